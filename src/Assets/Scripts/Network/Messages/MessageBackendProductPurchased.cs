/*
 * Describes the result of a product purchase: the purchase type, product id, request id, purchased
 * product, a byte result code and an optional transaction id.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.PurchasedProducts;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendProductPurchased : Message
    {
        public ProductId ProductId { get; private set; }
        public uint RequestId { get; private set; }
        public PurchasedProduct PurchasedProduct { get; private set; }
        public byte Result { get; private set; }

        /// <summary>
        /// These two are readonly fields and the members above are properties with private setters;
        /// either way, only the constructor sets them.
        /// </summary>
        public readonly PurchaseTypeEnum PurchaseTypeEnum;
        public readonly string TransactionId;

        public MessageBackendProductPurchased(Header header, PurchaseTypeEnum purchaseType, ProductId productId, uint requestId, PurchasedProduct purchasedProduct, byte result, string transactionId = null)
            : base(header)
        {
            PurchaseTypeEnum = purchaseType;
            ProductId = productId;
            RequestId = requestId;
            PurchasedProduct = purchasedProduct;
            Result = result;
            // Stays null when the caller omits transactionId.
            TransactionId = transactionId;
        }
    }
}
