/*
 * Event kinds about the current deck and card upgrades, numbered 0 to 7 in source order, from
 * CurrentDeckUpdated to CardUpgraded.
 */
namespace Assets.Scripts.System.Cards
{
    public enum CardManagerEventTypeEnum
    {
        CurrentDeckUpdated,
        CurrentDeckCleared,
        CardAddedInCurrentDeck,
        CardInsertedInCurrentDeck,
        CardRemovedFromCurrentDeck,
        CardsSwappedInCurrentDeck,
        CurrentDeckChanged,
        CardUpgraded
    }
}
