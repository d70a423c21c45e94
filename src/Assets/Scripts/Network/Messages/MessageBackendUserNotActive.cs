/*
 * Carries only a header, so its type alone carries its meaning.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUserNotActive : Message
    {
        public MessageBackendUserNotActive(Header header)
            : base(header)
        {
        }
    }
}
