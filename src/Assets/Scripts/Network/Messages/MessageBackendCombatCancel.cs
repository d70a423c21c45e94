/*
 * Carries only a header, so its type alone carries its meaning.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCombatCancel : Message
    {
        public MessageBackendCombatCancel(Header header)
            : base(header)
        {
        }
    }
}
