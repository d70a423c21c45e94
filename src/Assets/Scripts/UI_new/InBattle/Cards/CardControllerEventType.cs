/*
 * Two card events: Clicked (0, the default) and Released (1).
 */
namespace Assets.Scripts.UI_new.InBattle.Cards
{
    public enum CardControllerEventType
    {
        Clicked,
        Released
    }
}
