/*
 * Carries one unsigned time value that anyone can read but only the constructor sets.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCombatSearching : Message
    {
        public MessageBackendCombatSearching(Header header, uint time)
            : base(header)
        {
            Time = time;
        }

        public uint Time { get; private set; }
    }
}
