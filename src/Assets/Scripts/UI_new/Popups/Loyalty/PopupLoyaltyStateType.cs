/*
 * Loyalty popup states, from Opened (0) through WaitingForResolveCard (3).
 */
namespace Assets.Scripts.UI_new.Popups.Loyalty
{
    public enum PopupLoyaltyStateType
    {
        Opened,
        Processing,
        WaitingForUserSelection,
        WaitingForResolveCard,
    }
}
