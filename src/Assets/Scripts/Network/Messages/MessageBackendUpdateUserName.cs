/*
 * Carries one byte result code in a public field.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUpdateUserName : Message
    {
        public byte Result;

        public MessageBackendUpdateUserName(Header header, byte result)
            : base(header)
        {
            Result = result;
        }
    }
}
