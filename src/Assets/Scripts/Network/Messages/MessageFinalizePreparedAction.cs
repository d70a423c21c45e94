/*
 * Carries one byte result code that only the constructor sets.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageFinalizePreparedAction : Message
    {
        public byte Result { get; private set; }
        public MessageFinalizePreparedAction(Header header, byte result)
            : base(header)
        {
            Result = result;
        }
    }
}
