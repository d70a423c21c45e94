/*
 * Collects ExpeditionLineData entries into a list that starts empty and is filled by AddLineData.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Data;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendExpeditionsLineData : Message
    {
        public List<ExpeditionLineData> ExpeditionLineDataSet;

        public MessageBackendExpeditionsLineData(Header header)
            : base(header)
        {
            ExpeditionLineDataSet = new List<ExpeditionLineData>();
        }

        public void AddLineData(ExpeditionLineData rewardData)
        {
            // Adds an entry only when it is not already present, judged by ExpeditionLineData's
            // equality.
            if (!ExpeditionLineDataSet.Contains(rewardData))
            {
                ExpeditionLineDataSet.Add(rewardData);
            }
        }
    }
}
