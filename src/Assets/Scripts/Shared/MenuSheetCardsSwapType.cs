/*
 * Swap directions between battle and collection sheets; None (0) is the default.
 */
using SmartLocalization;

namespace Assets.Scripts.Shared
{
    public enum MenuSheetCardsSwapType
    {
        None,

        BattleToCollection,
        CollectionToBattle
    }
}
