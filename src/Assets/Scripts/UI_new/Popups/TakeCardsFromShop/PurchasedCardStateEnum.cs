/*
 * Purchased card states, from Unknown (0) through Collected (4), in source order.
 */
namespace Assets.Scripts.UI_new.Popups.TakeCardsFromShop
{
    public enum PurchasedCardStateEnum
    {
        Unknown,
        MovingToPresentationPivot,
        StayingOnPresentationPivot,
        MovingOnCollectPivot,
        Collected
    }
}
