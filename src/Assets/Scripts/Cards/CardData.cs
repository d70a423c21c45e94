/*
 * Holds one card's fixed attributes, set once in the constructor. It adds two live lookups:
 * whether the user owns the card and its maximum level. Cards are sortable by Id.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.Cards
{
    public class CardData : global::System.IComparable<CardData>
    {
        public CardData(CardIdEnum id, CardRarityTypeEnum rarity, ushort cost, GameObjectTypeEnum gameObjectType, ushort spawnCount,
                ushort deploySize, byte minimumLeague, bool isProducible)
        {
            Id = id;
            Rarity = rarity;
            Cost = cost;
            GameObjectType = gameObjectType;
            SpawnCount = spawnCount;
            DeploySize = deploySize;
            MinimumLeague = minimumLeague;
            IsProducible = isProducible;
        }

        public CardIdEnum Id { get; private set; }

        public CardRarityTypeEnum Rarity { get; private set; }

        public ushort Cost { get; private set; }

        public GameObjectTypeEnum GameObjectType { get; private set; }

        public ushort SpawnCount { get; private set; }

        public ushort DeploySize { get; private set; }

        public byte MinimumLeague { get; private set; }

        public bool IsProducible { get; private set; }

        /// <summary>
        /// Queries the CardManager on each access; true only when the user has a card record for
        /// this Id and that record is valid.
        /// </summary>
        public bool HasThisCard
        {
            get {
                var usercard = GameCore.Instance.CardManager.GetUserCardDataById(Id);
                return usercard != null && usercard.IsValid();
            }
        }

        /// <summary>
        /// The maximum level equals the number of character data entries stored for this card Id.
        /// </summary>
        public int GetMaxLevel()
        {
            return GameCore.Instance.DataStorage.GetCharacterDataCount(Id);
        }

	    /// <summary>
	    /// Orders cards by the underlying value of their Id, so sorting a list puts cards in enum
	    /// order; other must not be null.
	    /// </summary>
	    public int CompareTo(CardData other)
	    {
		    return this.Id.CompareTo(other.Id);
	    }
    }
}
