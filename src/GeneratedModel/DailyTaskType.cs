/*
 * Byte-sized daily task kinds numbered 1 to 16. No member has the value 0, so a
 * default-initialised DailyTaskType matches no named member.
 */
namespace GeneratedModel
{
    public enum DailyTaskType : byte
    {
        Win = 1,
        WinInARow = 2,
        ParticipateInBattles = 3,
        ReachLeague = 4,
        GainSpecificCurrency = 5,
        GetCardsOfSpecificRarity = 6,
        UpgradeCards = 7,

        WinWithingTimeInterval = 8,

        WinUsingSpecificIsland = 9,
        UseSpecificCardInCombat = 10,
        UseCardOfSpecificRarityInCombat = 11,
        DefeatSpecificIsland = 12,


        LaunchFactory = 13,
        LaunchSpecificFactoryLine = 14,

        SpendSpecificCurrency = 15,

        BuySpecificBooster = 16
    }
}
