/*
 * Holds three integer settings that callers set directly, plus a product list filled through
 * AddProduct.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Purchases.Products;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendAvailableInternalProductData : Message
    {
        public int MaxSameBoosters;
        public int CostIncreaseMaxCount;
        public int ClearTimeLeft;

        public List<IProduct> Products;
        public MessageBackendAvailableInternalProductData(Header header)
            : base(header)
        {
            // Sixteen is only the starting capacity; the list grows past it.
            Products = new List<IProduct>(16);
        }

        public void AddProduct(IProduct product)
        {
            // Appends without any duplicate check, so the order of calls is the list order.
            Products.Add(product);
        }
    }
}
