/*
 * Holds island data, either taking the caller's list or starting with an empty one.
 */
using System.Collections.Generic;
using Assets.Scripts.Islands;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendIslandData : Message
    {
        public MessageBackendIslandData(Header header, List<IIslandData> islandsData)
            : base(header)
        {
            // The list is kept by reference, so AddislandData changes the caller's list, and a
            // null list makes it throw.
            IslandsData = islandsData;
        }

        public MessageBackendIslandData(Header header)
            : base(header)
        {
            IslandsData = new List<IIslandData>();
        }

        public List<IIslandData> IslandsData { get; private set; }

        public void AddislandData(IIslandData islandData)
        {
            // Appends only entries the list does not already contain, judged by IIslandData's
            // equality.
            if (!IslandsData.Contains(islandData))
            {
                IslandsData.Add(islandData);
            }
        }
    }
}
