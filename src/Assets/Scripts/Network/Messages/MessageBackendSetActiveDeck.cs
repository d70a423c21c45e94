/*
 * Carries one byte result code in a public field.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendSetActiveDeck : Message
    {
        public byte Result;
        public MessageBackendSetActiveDeck(Header header, byte result)
            : base(header)
        {
            Result = result;
        }
    }
}
