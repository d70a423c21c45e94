/*
 * Carries one byte result code that only the constructor sets.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUpdatePushNotificationToken:Message
    {
        public byte Result { get; private set; }

        public MessageBackendUpdatePushNotificationToken(Header header, byte result) :
            base(header)
        {
            Result = result;
        }
    }
}
