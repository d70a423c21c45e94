/*
 * Holds a list of loyalty try costs, each built from a try number, a resource type and a cost.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Loyalty;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendLoyaltyTryCost : Message
    {
        public List<TryCost> TryCostData;

        public MessageBackendLoyaltyTryCost(Header header)
            : base(header)
        {
            // The capacity of nine is only the starting size.
            TryCostData = new List<TryCost>(9);
        }

        public void AddTryCost(ushort tryNumber, ResourceTypeEnum resourceType, ushort costUshort)
        {
            // Each call appends a new TryCost in call order and does not check for a repeated try
            // number.
            TryCostData.Add(new TryCost(tryNumber, resourceType, costUshort));
        }
    }
}
