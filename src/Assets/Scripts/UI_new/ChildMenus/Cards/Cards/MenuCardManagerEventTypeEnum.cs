/*
 * Menu card manager event kinds, numbered 0 to 8 in source order. They cover full updates, battle
 * deck edits, and the start, stop and completion of swaps.
 */
namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    public enum MenuCardManagerEventTypeEnum
    {
        DeckChanged,
        FullUpdate,
        BattleDeckCleared,
        CardAddedInBattleDeck,
        CardInsertedInBattleDeck,
        CardRemovedFromBattleDeck,
        StartSwap,
        StopSwap,
        CardsSwapped,
    }

}
