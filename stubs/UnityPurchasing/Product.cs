// Stand-in for the Unity IAP billing service: products as the store lists them, with no prices known.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public class ProductDefinition
    {
        public readonly string id;
        public readonly string storeSpecificId;
        public readonly ProductType type;

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    /// <summary>The stand-in store knows no prices: the price reads 0 with empty strings.</summary>
    public class ProductMetadata
    {
        public readonly string localizedPriceString = string.Empty;
        public readonly decimal localizedPrice;
        public readonly string isoCurrencyCode = string.Empty;
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        /// <summary>Set only while a paid purchase is delivered; null otherwise.</summary>
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> _byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var d in definitions)
                _byId[d.id] = new Product(d);
        }

        internal int Count => _byId.Count;

        /// <summary>Null for an id the store was not configured with.</summary>
        public Product WithID(string id)
        {
            return id != null && _byId.TryGetValue(id, out var p) ? p : null;
        }
    }
}
