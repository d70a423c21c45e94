/*
 * Carries the ActiveExpeditionData for a launched expedition, given once with the header.
 */
using Assets.Scripts.System.Expeditions;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendExpeditionLaunched : Message
    {
        public ActiveExpeditionData ExpeditionData;
        public MessageBackendExpeditionLaunched(Header header, ActiveExpeditionData expeditionData)
            : base(header)
        {
            ExpeditionData = expeditionData;
        }
    }
}
