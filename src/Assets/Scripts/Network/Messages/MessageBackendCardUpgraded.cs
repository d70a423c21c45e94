/*
 * Reports a card id together with a raw byte result code, both set once by the constructor.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCardUpgraded : Message
    {
        public CardIdEnum CardId;
        public byte Result;

        public MessageBackendCardUpgraded(Header header, CardIdEnum cardId, byte result) : base(header)
        {
            CardId = cardId;
            Result = result;
        }
    }
}
