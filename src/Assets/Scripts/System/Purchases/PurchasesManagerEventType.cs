/*
 * Purchase manager event kinds, with Unknown first as 0, followed by readiness, product data,
 * start and completion.
 */
namespace Assets.Scripts.System.Purchases
{
    public enum PurchasesManagerEventType
    {
        Unknown,
        InAppPurchaserIsReady,
        GotAvailableInternalProductData,
        GotAvailableExternalProductData,
        PurchaseStart,
        ProductPurchaseDone,
    }
}
