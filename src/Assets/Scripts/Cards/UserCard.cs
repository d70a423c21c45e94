/*
 * Tracks a player's owned copies and level of one card and keeps the shared counter
 * CardManager.cardsForUpgrade in step with whether this card has enough copies for its next
 * upgrade. Changes to quantity, level or card data go back through UpdateUpgradableState, which
 * touches the counter only when the state flips, so each card adds at most one to it;
 * ResetUpgradableState takes that one back.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.System.Cards;
using UnityEngine;

namespace Assets.Scripts.Cards
{
    public class UserCard
    {
        /// <summary>
        /// True while this card has added its one count to CardManager.cardsForUpgrade.
        /// </summary>
        private bool isInUpgradableState;

        public UserCard(CardIdEnum cardId, CardData cardData, byte level, uint quantity)
        {
            CardId = cardId;
            CardData = cardData;
            Level = level;
            Quantity = (int) quantity;

            UpdateUpgradableState();
        }

        public UserCard(CardIdEnum cardId, byte level, uint quantity)
        {
	        CardId = cardId;
	        Level = level;
	        Quantity = (int) quantity;
	        
	        UpdateUpgradableState();
        }
        
        public CardIdEnum CardId { get; private set; }
        public CardData CardData { get; private set; }
        public byte Level { get; private set; }
        public int Quantity { get; private set; }
        public int Extra { get; set; }
        public int FullQuantity => Quantity + Extra;

        private void UpdateUpgradableState()
        {
            // Without card data there is no rarity to look up, so the state and the shared counter
            // are left untouched.
            if (CardData == null)
                return;

            Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData =
                GameCore.Instance.DataStorage.GetCardUpgradingData(Level, CardData.Rarity);

            // Any count at or above the requirement counts as upgradable here, as in
            // HaveEnoughCardsForUpgrade.
            bool curState = cardUpgradingData != null && Quantity >= cardUpgradingData.CardsCount;
            // Only a flip changes the shared counter: with a requirement of 10, going from 9 to 10
            // copies adds one, and going on to 12 adds nothing.
            if (curState == isInUpgradableState)
                return;

            isInUpgradableState = curState;

            if (curState)
            {
                CardManager.cardsForUpgrade.value++;
            }
            else
            {
                CardManager.cardsForUpgrade.value--;
            }
        }

        /// <summary>
        /// Extra is the surplus above the requirement for the given level: 14 copies against 10
        /// gives 4, while 8 gives 0.
        /// </summary>
        public void UpdateExtra(int currCount, int level)
        {
	        Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData =
		        GameCore.Instance.DataStorage.GetCardUpgradingData((byte)level, CardData.Rarity);

	        if (cardUpgradingData == null)
	        {
		        Extra = 0;
		        return;
	        }
	        
	        Extra = Mathf.Max(0, currCount - (int)cardUpgradingData.CardsCount);
        }
        
        public void ResetUpgradableState()
        {
            if (isInUpgradableState)
            {
                CardManager.cardsForUpgrade.value--;
                isInUpgradableState = false;
            }
        }

        public void UpdateQuantity(int quantity)
        {
            // A loss first comes out of Extra, floored at zero.
            if (quantity < 0)
                Extra = Mathf.Max(0, Extra + quantity);

            // The sum is cast to ushort, so it wraps outside 0 to 65535: 3 plus -5 yields 65534.
            Quantity = (ushort)(Quantity + quantity);

            UpdateUpgradableState();
        }

        public void Upgrade()
        {
            // Cost is read for the current level before Level rises; upgrade data must exist for
            // that level, so check HaveEnoughCardsForUpgrade first.
            Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData =
                GameCore.Instance.DataStorage.GetCardUpgradingData(Level, CardData.Rarity);

            Level++;
            UpdateQuantity(-(int)cardUpgradingData.CardsCount);
            GameCore.Instance.UserStorage.UpdateCoins(-(int)cardUpgradingData.UpgradingCost);
            
            UpdateUpgradableState();
        }
        
        public void Degrade()
        {
	        // Refunds the cards and coins of the level below; with no data for it the level stays
	        // and only the state is rechecked.
	        Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData =
		        GameCore.Instance.DataStorage.GetCardUpgradingData((byte)(Level - 1), CardData.Rarity);

	        if (cardUpgradingData != null)
	        {
		        Level--;
		        UpdateQuantity((int)cardUpgradingData.CardsCount);
		        GameCore.Instance.UserStorage.UpdateCoins((int)cardUpgradingData.UpgradingCost);
	        }

	        UpdateUpgradableState();
        }


        public bool IsValid()
        {
            // A level-1 card with no copies counts as not owned.
            return Level > 1 || Quantity > 0;
        }

        public bool HaveEnoughCardsForUpgrade()
        {
            Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData =
                GameCore.Instance.DataStorage.GetCardUpgradingData(Level, CardData.Rarity);

            if (cardUpgradingData == null)
                return false;

            return Quantity >= cardUpgradingData.CardsCount;
        }

        public void SetCardData(CardData cardData)
        {
            CardData = cardData;

            UpdateUpgradableState();
        }
    }
}
