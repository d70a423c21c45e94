/*
 * Wraps one string of data, stored as given with the header.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendPreparedActionData : Message
    {
        public string Data;

        public MessageBackendPreparedActionData(Header header, string data)
            : base(header)
        {
            Data = data;
        }
    }
}
