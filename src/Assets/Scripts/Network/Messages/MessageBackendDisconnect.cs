/*
 * Carries only a header, so its type alone carries its meaning.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendDisconnect : Message
    {
        public MessageBackendDisconnect(Header header)
            : base(header)
        {

        }
    }
}
