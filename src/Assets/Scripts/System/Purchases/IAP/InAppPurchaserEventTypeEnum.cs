/*
 * In-app purchase event kinds, with Unknown as 0 so an unset value reads as Unknown.
 */
namespace Assets.Scripts.System.Purchases.IAP
{
    public enum InAppPurchaserEventTypeEnum
    {
        Unknown,
        Initialized,
        InitializeFailed,
        PurchaseDone,
        PurchaseFailed,
    }
}
