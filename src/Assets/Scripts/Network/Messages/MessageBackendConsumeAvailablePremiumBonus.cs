/*
 * Carries a byte result code, an unsigned amount and a 64-bit timestamp, all stored in public
 * fields by the constructor.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendConsumeAvailablePremiumBonus : Message
    {
        public byte Result;
        public uint Amount;
        public ulong Timestamp;

        public MessageBackendConsumeAvailablePremiumBonus(Header header, byte result, uint amount, ulong timestamp)
            : base(header)
        {
            Result = result;
            Amount = amount;
            Timestamp = timestamp;
        }
    }
}
