/*
 * Names the kinds of message as a plain int enum whose explicit values run without gaps from 0 to
 * 29, so each member maps to exactly one number. Names are not tied to OpcodeTypeEnum by value:
 * casting SharedPingFe2Any (29) to OpcodeTypeEnum does not give that enum's SharedPingFe2Any
 * (0xEA60).
 */
namespace Assets.Scripts.Shared
{
    public enum MessageTypeEnum
    {
        Connect = 0,
        Get = 1,
        TestCombatStart = 2,
        CombatStart = 3,
        CombatReady = 4,
        CombatCancel = 5,
        DropCard = 6,
        DeckUpdated = 7,
        ActiveDeckChanged = 8,
        UpdateUserName = 9,
        EndCombat = 10,
        ShowSmile = 11,
        UpgradeCard = 12,
        PickExpeditionReward = 13,
        LaunchExpedition = 14,
        GetCurrentLeaderBoard = 15,
        ExchangeCards = 16,
        GetUserProfile = 17,
        PurchaseStart = 18,
        PurchaseDone = 19,
        FetchInternalProduct = 20,
        UpdatePushNotificationToken = 21,
        FinalizePreparedAction = 22,
        NegativeReview = 23,
        PickLoyaltyItem = 24,
        AddPickLoyaltyItem = 25,
        GetAvailableLoyaltyItems = 26,
        AuthData = 27,
        AuthDiscrepancyResolve = 28,
        SharedPingFe2Any = 29
    }
}
