/*
 * Wraps Unity IAP: Initialize registers the given external products and starts asynchronous store
 * setup, and the IStoreListener callbacks report each outcome through the Changed event.
 * BuyProduct records the caller's request index and product id before starting a purchase, so
 * ProcessPurchase can attach that index to the matching completion. Completed purchases are left
 * pending, and the store holds them until ConfirmPendingPurchase is called for the product.
 * Restoring is only attempted on Apple platforms.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Purchases.Products.External;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.System.Purchases.IAP
{
    public class InAppPurchaser : IStoreListener
    {
        private IStoreController _storeController;
        private IExtensionProvider _extensionProvider;

        /// <summary>
        /// Request index and product id of the last purchase started by BuyProduct. ProcessPurchase
        /// compares the purchased product's id against _currentProductId to decide which index to
        /// report.
        /// </summary>
        private uint _requestIndex;
        private string _currentProductId;

        private ConfigurationBuilder _builder;

        public event EventHandler<InAppPurchaserEventArgs> Changed;

        public bool IsInitialized
        {
            // Both references are set only in OnInitialized, so this stays false until the store
            // has finished its asynchronous setup.
            get { return _storeController != null && _extensionProvider != null; }
        }

        public bool CanMakePayments
        {
            get { return true; }
        }

        public void Initialize(List<ExternalProduct> products)
        {
            if (IsInitialized)
                return;

            _requestIndex = 0;
            _currentProductId = string.Empty;

            var m = StandardPurchasingModule.Instance();
            _builder = ConfigurationBuilder.Instance(m);

            // Each product is registered with its id and the consumability type it holds at the
            // time of this call.
            for (var i = 0; i < products.Count; i++)
                _builder.AddProduct(products[i].GetId(), products[i].ConsumabilityType);

            // Returns before the store is ready. OnInitialized or OnInitializeFailed is called
            // later and raises Changed with the matching event type.
            UnityPurchasing.Initialize(this, _builder);
        }

        public bool BuyProduct(string productId, uint requestIndex)
        {
            // True only means a purchase was started; the result arrives later through
            // ProcessPurchase or OnPurchaseFailed. Each false path logs which of the three checks
            // failed.
            if (IsInitialized)
            {
                var product = _storeController.products.WithID(productId);

                if (product != null)
                {
                    if (product.availableToPurchase)
                    {
                        Debug.Log($"{nameof(InAppPurchaser)}. Purchasing a product asynchronously. Id: {productId}");
                        _requestIndex = requestIndex;
                        _currentProductId = productId;

                        _storeController.InitiatePurchase(productId);

                        return true;
                    }
                    else
                        Debug.LogError(
                            $"{nameof(InAppPurchaser)}. Can not buy the product {productId}. It is not available for purchase.");
                }
                else
                    Debug.LogError($"{nameof(InAppPurchaser)}. Can not find a product with id: {productId}");
            }
            else
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not buy a product: purchaser is not initialized.");

            return false;
        }

        public void RestorePurchases()
        {
            if (!IsInitialized)
            {
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not buy a product: purchaser is not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log($"{nameof(InAppPurchaser)}. Purchases restoring was started...");
                var apple = _extensionProvider.GetExtension<IAppleExtensions>();

                // Restored transactions arrive through ProcessPurchase, where they report request
                // index 0 unless their id equals _currentProductId.
                apple.RestoreTransactions((result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result +
                              ". If no further messages, no purchases available to restore.");
                });
            }
            else
                Debug.LogError(
                    $"{nameof(InAppPurchaser)}. Can not restore on this platform: {Application.platform}");
        }

        public ProductMetadata GetProductMetadata(string productId)
        {
            if (!IsInitialized)
            {
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not get metadata of product: purchaser is not initialized.");
                return null;
            }

            var product = _storeController.products.WithID(productId);

            // Returns null both for unknown ids and for products the store lists as unavailable,
            // and both cases log the same not-found message.
            if (product != null && product.availableToPurchase)
                return product.metadata;
            else
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not find a product with id: {productId}");

            return null;
        }

        public void ConfirmPendingPurchase(string productId)
        {
            if (!IsInitialized)
            {
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not confirm pending: purchaser is not initialized.");
                return;
            }

            var product = _storeController.products.WithID(productId);

            if (product != null)
                _storeController.ConfirmPendingPurchase(product);
            else
                Debug.LogError($"{nameof(InAppPurchaser)}. Can not find a product with id: {productId}");
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log($"{nameof(InAppPurchaser)}. Initialized.");

            _storeController = controller;
            _extensionProvider = extensions;

            OnChanged(new InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum.Initialized));
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError($"{nameof(InAppPurchaser)}. Initializing failed with error: {error}");
            OnChanged(new InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum.InitializeFailed));
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Example: after BuyProduct("gems", 7), a purchase of "gems" reports 7 and a purchase
            // of any other id reports 0. The stored id is not cleared here, so a later event for
            // the same id also reports 7.
            var currentRequestIndex = _currentProductId == e.purchasedProduct.definition.id ? _requestIndex : 0;

            OnChanged(new InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum.PurchaseDone, e, currentRequestIndex));

            // Pending keeps the transaction open in the store until ConfirmPendingPurchase is
            // called for this product.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogError(
                $"{nameof(InAppPurchaser)}. Product purchasing failed. Product id: {product.definition.storeSpecificId}; Reason: {failureReason}.");
            OnChanged(new InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum.PurchaseFailed));
        }

        private void OnChanged(InAppPurchaserEventArgs e)
        {
            // Copying the delegate first means that a subscriber removing itself between the null
            // check and the call cannot leave a null handler to invoke.
            var handler = Changed;

            if (handler != null)
                handler(this, e);
        }
    }
}
