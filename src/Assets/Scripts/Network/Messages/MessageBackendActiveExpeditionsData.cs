/*
 * Gathers active expedition entries into a list that starts empty and is filled through
 * AddExpeditionData.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Expeditions;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendActiveExpeditionsData : Message
    {
        public List<ActiveExpeditionData> ActiveExpeditionsData;
        public MessageBackendActiveExpeditionsData(Header header)
            : base(header)
        {
            ActiveExpeditionsData = new List<ActiveExpeditionData>();
        }

        public void AddExpeditionData(ActiveExpeditionData processData)
        {
            // Skips an entry the list already holds, judged by ActiveExpeditionData's equality;
            // the check scans the whole list, so each add costs time in proportion to its length.
            if (!ActiveExpeditionsData.Contains(processData))
            {
                ActiveExpeditionsData.Add(processData);
            }
        }
    }
}
