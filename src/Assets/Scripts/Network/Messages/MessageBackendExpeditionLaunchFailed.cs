/*
 * Reports a failed expedition launch as a single raw byte reason.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendExpeditionLaunchFailed : Message
    {
        public byte Reason;
        public MessageBackendExpeditionLaunchFailed(Header header, byte reason)
            : base(header)
        {
            Reason = reason;
        }
    }
}
