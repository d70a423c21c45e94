/*
 * Internal enum of card operations. None is 0, the default, and five operations follow it.
 */
namespace Assets.Scripts.System.Cards
{
    enum CardOperationsTypeEnum
    {
        None,
        Add,
        Swap,
        Remove,
        ChangeDeck,
        CleareDeck
    }
}
