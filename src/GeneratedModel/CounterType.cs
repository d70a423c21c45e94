/*
 * Byte-sized counter kinds with explicit values 0 to 17, so the stored numbers stay the same
 * whatever order the members are listed in.
 */
namespace GeneratedModel
{
    public enum CounterType : byte
    {
        Battle = 0,
        DefeatIsland = 1,
        WinWithIsland = 2,
        GainCurrency = 3,
        SpendCurrency = 4,
        
        GainCardByRarity = 5,
        GainCard = 6,

        WinInTimeInterval = 7,

        GeneralInformation = 8,

        CardUpgradedByRarity = 9,
        CardUpgraded = 10,

        CardUsedInBattleByRarity = 11,
        CardUsedInBattleByOptionalId = 12,

        FactoryLaunchedByOptionalId = 13,
        InternalPurchaseByOptionalId = 14,
        BoosterPurchaseByOptionalId = 15,
        InnAppPurchaseByOptionalId = 16,

        TasksDone = 17,
        /// <summary>
        /// CollectingTask is an alias for TasksDone: both are 17 and compare equal, and .NET does
        /// not specify which of the two names ToString returns.
        /// </summary>
        CollectingTask = TasksDone
    }
}
