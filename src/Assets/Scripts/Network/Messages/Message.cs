/*
 * Abstract base that stores the header handed to each derived message's constructor.
 */
namespace Assets.Scripts.Network.Messages
{
    public abstract class Message
    {
        protected Message(Header header)
        {
            Header = header;
        }

        public Header Header { get; private set; }
    }
}
