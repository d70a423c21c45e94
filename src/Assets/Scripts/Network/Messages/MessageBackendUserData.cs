/*
 * Carries one user's state in public fields that the creator sets after construction, covering
 * name, deck, rank, currencies, ratings and stats, plus a dictionary of boosters bought today.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUserData : Message
    {
        public string Name;

        public byte ActiveDeck;
        public ushort Rank;
        public byte League;

        public uint Coins;

        public byte Oil;
        public byte LockedOil;
        public uint Premium;

        public int PremiumBonus;
        public ulong PremiumBonusTimestamp;
        public byte MaxOil;

        public ulong LeaderbordId;
        public uint RegionNumber;

        public ulong RegionalRating;
        public ulong GlobalRating;
        /// <summary>
        /// The delta fields are signed 64-bit values, so a rating can go down as well as up, while
        /// the ratings themselves are unsigned.
        /// </summary>
        public long RegionalRatingDelta;
        public long GlobalRatingDelta;
        public long RegionalRatingDeltaCurrent;
        public long GlobalRatingDeltaCurrent;

        public ushort MaxRank;
        public uint Wins;
        public uint FavoriteCardId;
        public uint FavoriteIslandId;
        public uint SupportId;

        public Dictionary<uint, uint> BoostersBoughtToday;

        public MessageBackendUserData(Header header) : base(header)
        {
            // Three is only the starting capacity of the dictionary.
            BoostersBoughtToday = new Dictionary<uint, uint>(3);
        }

        public void AddBoughtBooster(uint boosterIndex, uint count)
        {
            // Add throws ArgumentException when the booster index is already a key, so each
            // booster appears once.
            BoostersBoughtToday.Add(boosterIndex, count);
        }
    }
}
