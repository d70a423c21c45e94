namespace Assets.Scripts.Network.Messages
{
    /// <summary>
    /// Result of claiming the premium bonus.
    /// </summary>
    public class MessageBackendConsumeAvailablePremiumBonus : Message
    {
        public byte Result;
        public uint Amount;
        public ulong Timestamp;

        public MessageBackendConsumeAvailablePremiumBonus(Header header, byte result, uint maxAmount, ulong timestamp)
            : base(header)
        {
            Result = result;
            // The constructor argument is named maxAmount but is stored in Amount.
            Amount = maxAmount;
            Timestamp = timestamp;
        }
    }
}
