/*
 * Carries one byte result code that only the constructor sets.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPurchaseDone : Message
    {
        public MessageBackendPurchaseDone(Header header, byte result)
            : base(header)
        {
            Result = result;
        }

        public byte Result { get; private set; }
    }
}
