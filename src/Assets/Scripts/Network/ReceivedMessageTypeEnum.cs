/*
 * Members have implicit sequential values starting at 0, so each member's number depends on its
 * position in the list. Inserting or reordering members shifts every value after that point. For
 * example, BackendUserNotActive is 1, UpdateUserName is 2 and IslandsData is 3.
 */
namespace Assets.Scripts.Network
{
    public enum ReceivedMessageTypeEnum
    {
        BackendUserData,
        /// <summary>
        /// Another name for BackendUserData; the next member still counts on from 0, so it is 1.
        /// </summary>
        UserData = BackendUserData,
        BackendUserNotActive,

        UpdateUserName,

        IslandsData,

        CardData,

        CardUpgradeData,
        CardRarityLimitData,

        UpgradeCard,
        UserCardData,

        UserDeckData,

        DeckUpdated,

        ActiveDeckChanged,

        CurrentLeaderBoard,

        UserIslandsData,

        UserProfile,

        PreparedActionData,
        FinalizePreparedAction,

        CharactersData,
        CombatSearching,
        CombatFound,
        CombatNotFound,
        CombatPrepare,
        CombatStart,
        CombatFinished,

        DropCardData,
        ShowEnemyEmotion,

        BothPlayersReadyForFight,
        OpponentDisconnected,
        OpponentReconnected,
        CombatRestore,

        ActiveExpeditionsData,

        ExpeditionLaunched,
        ExpeditionLaunchFailed,

        ExpeditionLineData,

        ExpeditionRewardPicked,

        ExpeditionLaunchesPerPeriod,

        ExpeditionFinisedWithPremium,

        CounterData,
        DailyTaskData,

        AvailableInternalProductData,
        AvailableExternalProductData,

        PurchaseStart,
        PurchaseDone,
        InternalProductFetched,
        ProductsPresentationData,

        UpdatePushNotificationToken,

        AvailableLoyaltyTriesData,
        PickLoyaltyItemFailed,
        PickLoyaltyItemSucceeded,
        LoyaltyTryCost,

        /// <summary>
        /// The three Auth members come last, so any member added before them changes their numbers.
        /// </summary>
        AuthDiscrepancy,
        AuthDiscrepancyResolved,
        AuthResetAuth,
    }
}
