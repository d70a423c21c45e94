/*
 * Internal states. Blocked is 0, so an unset state reads as Blocked.
 */
namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    enum MenuCardManagerState
    {
        Blocked,
        WaitingForCommand,
        CardClicked,
        SwapRunning
    }
}
