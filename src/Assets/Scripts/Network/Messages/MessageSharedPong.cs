/*
 * Carries only a header, so its type alone carries its meaning.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageSharedPong : Message
    {
        public MessageSharedPong(Header header) : base(header)
        {
        }
    }
}
