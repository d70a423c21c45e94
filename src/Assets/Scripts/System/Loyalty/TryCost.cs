/*
 * Immutable price of one loyalty pick attempt: the try number it applies to, the resource it
 * charges and the amount.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Loyalty
{
    public class TryCost
    {
        public readonly ushort TryNumber;
        public readonly ResourceTypeEnum ResourceType;
        public readonly ushort Cost;

        public TryCost(ushort tryNumber, ResourceTypeEnum resourceType, ushort cost)
        {
            TryNumber = tryNumber;
            ResourceType = resourceType;
            Cost = cost;
        }
    }
}
