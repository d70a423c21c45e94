/*
 * Holds a list of island ids that starts empty with a capacity of sixteen.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Messages
{
    public class MessageUserIslandsData : Message
    {
        public MessageUserIslandsData(Header header) : base(header)
        {
            Islands = new List<IslandIdEnum>(16);
        }

        public List<IslandIdEnum> Islands { get; private set; }

        public void AddIsland(IslandIdEnum islandId)
        {
            // Appends in call order and does not check for duplicates.
            Islands.Add(islandId);
        }
    }
}
