/*
 * Menu card event kinds, from PointerDown (0) through MovementFinished (4).
 */
namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    public enum MenuCardControllerEventType
    {
        PointerDown,
        Clicked,
        Activated,
        Deactivated,
        MovementFinished
    }
}
