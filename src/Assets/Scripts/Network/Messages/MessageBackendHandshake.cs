/*
 * Carries a handshake string that is set only through the constructor.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendHandshake : Message
    {
        public MessageBackendHandshake(Header header, string message)
            : base(header)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
