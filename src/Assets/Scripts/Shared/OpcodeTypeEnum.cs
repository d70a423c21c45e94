/*
 * Assigns a 16-bit code to each opcode, grouped by range, with every value written out so the
 * order of members in the source has no effect on their numbers. Several members are second names
 * for an existing value. With such aliases Enum.ToString may return either name, and a switch
 * cannot list two aliases as separate case labels because they are the same constant. The ushort
 * base caps every value at 0xFFFF, which is 65535.
 */
namespace Assets.Scripts.Shared
{
    //Typeof ushort
    public enum OpcodeTypeEnum : ushort
    {
        /// <summary>
        /// Zero is the default of any unset OpcodeTypeEnum field or array slot, so such a value
        /// reads as Unknown.
        /// </summary>
        Unknown = 0x0000,

        //GateWay Messages
        GatewayHandshakeGw2Fe = 0x0001,
        GatewayHandshakeFe2Gw = 0x0002,
        GatewayBackendDataGw2Fe = 0x2712,
        GatewayMaintenanceGw2Fe = 0x2713,
        GatewayVersionUpdateRequiredGw2Fe = 0x2714,

        //Backend Messages Diapason: 10 000 - 19 999
        BackendHandshakeBe2Fe = 0x2774,
        BackendHandshakeFe2Be = 0x2775,
        BackendUserNotActiveBe2Fe = 0x27D9,
        /// <summary>
        /// The auth group takes 0x27D1 to 0x27D5 (10193 to 10197), while BackendUserNotActiveBe2Fe
        /// just above sits at 0x27D9 (10201).
        /// </summary>
        BackendGCAuthDataFe2Be = 0x27D1,
        BackendGCAuthDiscrepancyBe2Fe = 0x27D2,
        BackendGCAuthResolveDiscrepancyFe2Be = 0x27D3,
        /// <summary>
        /// Alias: the same value as BackendGCAuthResolveDiscrepancyFe2Be (0x27D3), so the two names
        /// compare equal.
        /// </summary>
        BackendGCAuthDiscrepancyResolveFe2Be = BackendGCAuthResolveDiscrepancyFe2Be,
        BackendGCAuthDiscrepancyResolvedBe2Fe = 0x27D4,
        BackendGCAuthResetBe2Fe = 0x27D5,

        /// <summary>
        /// Members here are out of numeric order, with 0x2776 listed after 0x27D5. The explicit
        /// values, not the position, fix each number.
        /// </summary>
        BackendUserDataBe2Fe = 0x2776,
        BackendIslandDataBe2Fe = 0x2788,
        BackendCardDataBe2Fe = 0x2789,
        BackendUserCardDataBe2Fe = 0x278A,
        BackendDeckDataBe2Fe = 0x278B,
        BackendCharacterDataBe2Fe = 0x278C,

        BackendCombatStartFe2Be = 0x2777,
        BackendCombatCancelFe2Be = 0x2778,
        /// <summary>
        /// Matchmaking goes to the backend, so these two name the backend's opcodes.
        /// </summary>
        BattleCombatStartFe2Ba = BackendCombatStartFe2Be,
        /// <summary>
        /// Alias of BackendCombatCancelFe2Be, value 0x2778.
        /// </summary>
        BattleCombatCancelFe2Ba = BackendCombatCancelFe2Be,
        BackendCombatSearchingBe2Fe = 0x2779,
        BackendCombatFoundBe2Fe = 0x277A,

        BackendUpdateDeckBe2Fe = 0x278E,
        BackendUpdateDeckFe2Be = 0x278D,
        BackendSetActiveDeckFe2Be = 0x278F,

        BackendUpdateUserNameFe2Be = 0x2792,
        BackendTestCombatStartFe2Be = 0x2793,
        /// <summary>
        /// Alias of BackendTestCombatStartFe2Be, value 0x2793.
        /// </summary>
        TestBattleCombatStartFe2Ba = BackendTestCombatStartFe2Be,

        BackendUpgradeCardFe2Be = 0x2794,
        BackendCardUpgradedBe2Fe = 0x2795,

        BackendActiveExpeditionsDataBe2Fe = 0x2796,
        BackendPickFactoryProcessRewardFe2Be = 0x2797,
        /// <summary>
        /// Alias of BackendPickFactoryProcessRewardFe2Be (0x2797), so one code has two names.
        /// </summary>
        BackendPickExpeditionRewardFe2Be = BackendPickFactoryProcessRewardFe2Be,
        BackendPickExpeditionRewardBe2Fe = 0x2798,
        BackendCardUpgradeDataBe2Fe = 0x2799,
        BackendLaunchExpeditionFe2Be = 0x279A,
        BackendExpeditionLaunchedBe2Fe = 0x279B,
        BackendExpeditionLaunchFailedBe2Fe = 0x279C,

        BackendAvailableLoyaltyTriesDataBe2Fe = 0x279D,
        BackendPickLoyaltyItemFe2Be = 0x279E,
        BackendPickLoyaltyItemFailedBe2Fe = 0x279F,
        BackendPickLoyaltyItemSucceededBe2Fe = 0x27A0,
        BackendExpeditionLinesDataBe2Fe = 0x27A1,

        BackendPurchaseStartFe2Be = 0x27A2,
        BackendPurchaseDoneFe2Be = 0x27A3,
        BackendPurchaseDoneBe2Fe = 0x27A4,

        BackendPremiumBonusDataBe2Fe = 0x27A5,
        BackendConsumeAvailablePremiumBonusFe2Be = 0x27A6,
        BackendConsumeAvailablePremiumBonusBe2Fe = 0x27A7,

        BackendSetActiveDeckBe2Fe = 0x27A8,
        BackendCardRarityInDeckLimitBe2Fe = 0x27A9,
        BackendUpdateUserNameBe2Fe = 0x27AA,
        BackendSpellDataBe2Fe = 0x27AD,

        BackendNoActiveCombatBe2Fe = 0x27AE,

        BackendStaticDataUpToDateBe2Fe = 0x27B0,

        BackendCombatNotFoundBe2Fe = 0x27B1,

        BackendUsePromoCodeFe2Be = 0x27B2,
        BackendPromoCodeUseFailedBe2Fe = 0x27B3,
        BackendPromoCodeUseSucceededBe2Fe = 0x27B4,

        BackendGetCurrentLeaderBoardFe2Be = 0x27B5,
        BackendCurrentLeaderBoardBe2Fe = 0x27B6,

        //PuchasesData
        BackendPurchasableProductsDataBe2Fe = 0x27B7,
        BackendPurchaseStartBe2Fe = 0x27B9,

        //InternalPurchasesConnect
        BackendAvailableInternalProductDataBe2Fe = 0x27BA,
        BackendFetchInternalProductFe2Be = 0x27BB,
        BackendInternalProductFetchedBe2Fe = 0x27BC,

        //Profile
        BackendGetUserProfileFe2Be = 0x27C3,
        BackendUserProfileBe2Fe = 0x27C4,
        BackendUserIslandsDataBe2Fe = 0x27C5,
        BackendProductsPresentationDataBe2Fe = 0x27C6,
        BackendUpdatePushNotificationTokenFe2Be = 0x27C7,
        BackendUpdatePushNotificationTokenBe2Fe = 0x27C8,
        BackendFinalizePreparedActionFe2Be = 0x27C9,
        BackendFinalizePreparedActionBe2Fe = 0x27CA,
        BackendPreparedActionDataBe2Fe = 0x27CB,
        BackendAddPickLoyaltyItemFe2Be = 0x27CC,
        BackendGetAvailableLoyaltyItemsFe2Be = 0x27CD,
        BackendLoyaltyTryCostBe2Fe = 0x27CE,

        BackendNegativeReviewFe2Be = 0x27CF,

        BackendFactoryLaunchesPerPeriodBe2Fe = 0x27D0,

        BackendDisconnectBe2Fe = 0x27D6,

        BackendFinishFactoryProcessFe2Be = 0x27D7,
        BackendFinishFactoryProcessBe2Fe = 0x27D8,
        //Battle Messages
        BattleHandshakeBa2Fe = 0x4E1F,
        BattleHandshakeFe2Ba = 0x4E20,

        BattleCombatPrepareBa2Fe = 0x4E21,
        BattleCombatNotFoundBa2Fe = 0x4E22,
        BattleCombatReadyFe2Ba = 0x4E23,
        /// <summary>
        /// Alias of BattleCombatReadyFe2Ba (0x4E23).
        /// </summary>
        BattleCombatLoadedFe2Ba = BattleCombatReadyFe2Ba,

        BattleCombatStartBa2Fe = 0x4E24,

        BattleDropCardEventFe2Ba = 0x4E25,
        BattleDropCardEventBa2Fe = 0x4E26,
        /// <summary>
        /// Alias of BattleDropCardEventBa2Fe (0x4E26), not of BattleDropCardEventFe2Ba at 0x4E25.
        /// </summary>
        BattleDropCard = BattleDropCardEventBa2Fe,

        BattleEndCombatFe2Ba = 0x4E27,
        /// <summary>
        /// Alias of BattleEndCombatFe2Ba (0x4E27). BattleCombatEndedBa2Fe below is a different
        /// value, 0x4E28.
        /// </summary>
        BattleCombatEndedFe2Ba = BattleEndCombatFe2Ba,

        BattleCombatEndedBa2Fe = 0x4E28,

        BattleChecksumFe2Ba = 0x4E2A, //20010

        BattleShowSmileFe2Ba = 0x4E2B,
        BattleShowSmileBa2Fe = 0x4E2C,

        BattleCombatRestoreBa2Fe = 0x4E2F,

        BattleEchangeCardsFe2Ba = 0x4E30,
        /// <summary>
        /// This Backend-prefixed name aliases the battle value 0x4E30 (20016), so it does not fall
        /// in the 10 000 range of the other backend members.
        /// </summary>
        BackendExchangeCardsFe2Be = BattleEchangeCardsFe2Ba,

        BattleBothPlayersReadyForFightBa2Fe = 0x4E31,

        BattleOpponentDisconnectedBa2Fe = 0x4E32,
        BattleOpponentReconnectedBa2Fe = 0x4E33,

        //Counters_Messages Diapason: 10 202 - 10 204
        Counters_ValuesBa2Fe = 0x27DA,
        Counters_UpdateBa2Fe = 0x27DB,
        //DailyTasks_Messages Diapason: 10 205 -
        DailyTasks_CurrentTasksBa2Fe = 0x27DD,
        DailyTasks_SwapTaskFe2Ba = 0x27DE,
        DailyTasks_TaskSwapFailedBa2Fe = 0x27DF,
        DailyTasks_TaskSwapedBa2Fe = 0x27E0,
        DailyTasks_CompleteTaskFe2Ba = 0x27E1,
        DailyTasks_TaskCompletionFailedBa2Fe = 0x27E2,
        DailyTasks_TaskCompleted = 0x27E3,
        DailyTasks_RefreshDailyTasksFe2Ba = 0x27E5,

        //Shared Messages Diapason: 60000 - 65535 (65535 is the max value for 16 bits)
        SharedPingFe2Any = 0xEA60,
        SharedPongAny2Fe = 0xEA61,
    }
}
