/*
 * Carries two unsigned settings, MaxAmount and Interval, set by the constructor.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPremiumBonusData : Message
    {
        public uint MaxAmount;
        public uint Interval;

        public MessageBackendPremiumBonusData(Header header, uint maxAmount, uint interval)
            :base(header)
        {
            MaxAmount = maxAmount;
            Interval = interval;
        }
    }
}
