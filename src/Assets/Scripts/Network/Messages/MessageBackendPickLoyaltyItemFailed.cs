/*
 * Reports a failed loyalty pick as a single raw byte reason.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPickLoyaltyItemFailed : Message
    {
        public byte Reason;

        public MessageBackendPickLoyaltyItemFailed(Header header, byte reason)
            : base(header)
        {
            Reason = reason;
        }
    }
}
