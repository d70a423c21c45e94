/*
 * Carries one user's profile snapshot (id, name, rank, league, coins, oil, premium values and a
 * premium bonus with its timestamp) as event data; the constructor copies each argument into the
 * public field of the same meaning.
 */
using System;

namespace Assets.Scripts.System.UserData
{
    public class UserDataEventArgs : EventArgs
    {
        public Guid UserId;
        public string UserName;
        public ushort Rank;
        public byte League;
        public uint Coins;
        public byte Oil;
        public uint Premium;
        public int PremiumBonus;
        public ulong PremiumBonusTimeStamp;

        public UserDataEventArgs(Guid userId, String userName, ushort rank, byte league, 
            uint coins, byte oil, uint premium, int premiumBonus, ulong premiumBonusTimestamp)
        {
            UserId = userId;
            UserName = userName;
            Rank = rank;
            League = league;
            Coins = coins;
            Oil = oil;
            Premium = premium;
            PremiumBonus = premiumBonus;
            PremiumBonusTimeStamp = premiumBonusTimestamp;
        }
    }
}
