/*
 * Carries a byte result code and an unsigned value named ProblemCard.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUpdateDeck : Message
    {
        public byte Result;
        public uint ProblemCard;

        public MessageBackendUpdateDeck(Header header, byte result, uint problemCard)
            : base(header)
        {
            Result = result;
            ProblemCard = problemCard;
        }
    }
}
