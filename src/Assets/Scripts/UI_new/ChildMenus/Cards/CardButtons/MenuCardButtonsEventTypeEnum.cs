/*
 * Card button event kinds, from Drop (0) through Upgrade (4).
 */
namespace Assets.Scripts.UI_new.ChildMenus.Cards.CardButtons
{
    public enum MenuCardButtonsEventTypeEnum
    {
        Drop,
        Pick,
        Swap,
        Info,
        Upgrade

    }
}
