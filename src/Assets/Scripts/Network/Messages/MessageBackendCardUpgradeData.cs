/*
 * Wraps one JSONObject, given with the header, in a public field.
 */
namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCardUpgradeData : Message
    {
        public JSONObject Json;

        public MessageBackendCardUpgradeData(Header header, JSONObject json) : base(header)
        {
            Json = json;
        }
    }
}
