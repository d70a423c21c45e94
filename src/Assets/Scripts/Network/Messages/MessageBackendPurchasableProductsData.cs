/*
 * Holds a list of products, filled through AddExternalProduct.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Purchases.Products;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPurchasableProductsData : Message
    {
        public List<IProduct> Products;
        public MessageBackendPurchasableProductsData(Header header)
            : base(header)
        {
            // Twelve is a starting capacity; the list grows as needed.
            Products = new List<IProduct>(12);
        }

        public void AddExternalProduct(IProduct product)
        {
            // Appends without a duplicate check.
            Products.Add(product);
        }
    }
}
