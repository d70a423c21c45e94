/*
 * Reports a successful loyalty pick by its unsigned revenue id.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPickLoyaltyItemSucceeded : Message
    {
        public uint RevenueId;

        public MessageBackendPickLoyaltyItemSucceeded(Header header, uint revenueId)
            : base(header)
        {
            RevenueId = revenueId;
        }
    }
}
