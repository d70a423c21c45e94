/*
 * Kinds of change to the current deck, from Cleared (0) to CardRemoved (4).
 */
namespace Assets.Scripts.System.Cards
{
    public enum CurrentDeckChangedEventTypeEnum
    {
        Cleared,
        CardAdded,
        CardInserted,
        CardSwapped,
        CardRemoved
    }
}
