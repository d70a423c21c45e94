/*
 * Pairs an ExternalProductId with a byte result code, both read-only from outside once the
 * constructor has set them.
 */
using Assets.Scripts.System.Purchases.Products;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPurchaseStart : Message
    {
        public MessageBackendPurchaseStart(Header header, ExternalProductId id, byte result)
            : base(header)
        {
            ProductId = id;
            Result = result;
        }

        public ExternalProductId ProductId { get; private set; }

        public byte Result { get; private set; }
    }
}
