/*
 * Names five card-menu actions that the analytics card-management call receives with the card
 * data.
 */
namespace Core.Analytics
{
    public enum CardManageType
    {
        Information,
        Pick,
        Upgrade,
        Drop,
        Swap
    }
}
