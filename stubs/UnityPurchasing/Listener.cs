// Stand-in for the Unity IAP billing service: the listener, controller and extension interfaces, and the result enums.
using System;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>
    /// Unity also has PurchasingUnavailable and AppNotKnown here.
    /// </summary>
    public enum InitializationFailureReason { NoProductsAvailable }

    public enum PurchaseProcessingResult { Complete, Pending }

    /// <summary>
    /// Unity also has others here, such as UserCancelled and PurchasingUnavailable.
    /// </summary>
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }
}
