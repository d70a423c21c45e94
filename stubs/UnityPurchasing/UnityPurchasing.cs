// Stand-in for the Unity IAP billing service: the store answers unpaid; only a test may pay a purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static bool _payNextPurchase;

        /// <summary>
        /// Lists the configured products; with none configured the store fails as the real one does.
        /// The listener is answered at once.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new ProductCollection(builder.Products);
            if (products.Count == 0)
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else
                listener.OnInitialized(new Store(listener, products), new Store.Extensions());
        }

        /// <summary>
        /// Test hook, for tests only: the next purchase started is paid and goes to ProcessPurchase.
        /// Without it every purchase fails unpaid.
        /// </summary>
        public static void TestPayNextPurchase()
        {
            _payNextPurchase = true;
        }

        private class Store : IStoreController
        {
            private readonly IStoreListener _listener;

            public ProductCollection products { get; }

            public Store(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    _listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)),
                        PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!_payNextPurchase)
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                _payNextPurchase = false;
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            /// <summary>The stand-in store keeps no transaction open across runs, so there is nothing to close.</summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }

            public class Extensions : IExtensionProvider, IAppleExtensions
            {
                public T GetExtension<T>()
                {
                    return this is T extension ? extension : default;
                }

                /// <summary>Nothing was ever paid, so the restore ends at once with nothing to deliver.</summary>
                public void RestoreTransactions(Action<bool> callback)
                {
                    callback(true);
                }
            }
        }
    }
}
