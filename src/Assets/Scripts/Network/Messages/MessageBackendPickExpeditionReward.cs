/*
 * Reports an unsigned internal id together with a raw byte result code.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPickExpeditionReward : Message
    {
        public ushort InternalId;
        public byte Result;

        public MessageBackendPickExpeditionReward(Header header, ushort internalId, byte result)
            : base(header)
        {
            InternalId = internalId;
            Result = result;
        }
    }
}
