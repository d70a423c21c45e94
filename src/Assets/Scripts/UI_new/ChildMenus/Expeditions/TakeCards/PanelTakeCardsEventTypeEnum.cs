/*
 * Two panel events: Closed (0, the default) and StartTakingCards (1).
 */
namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards
{
    public enum PanelTakeCardsEventTypeEnum
    {
        Closed,
        StartTakingCards,
    }
}
