/*
 * Card info popup actions, from Upgrade (0) through Exchange (4), in source order.
 */
namespace Assets.Scripts.UI_new.Popups.CardInfo
{
    public enum PopupCardsInformationEventTypeEnum
    {
        Upgrade,
        Drop,
        Pick,
        Swap,
        Exchange
    }
}
