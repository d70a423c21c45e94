/*
 * Per-rarity settings, a deck limit and a return cost, fixed at construction. DataStorage looks
 * them up by rarity.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Data
{
    public class CardRarityData
    {
        public readonly byte Limit;
        public readonly uint ReturnCost;

        public CardRarityData(byte limit, uint returnCost)
        {
            Limit = limit;
            ReturnCost = returnCost;
        }
    }
}
