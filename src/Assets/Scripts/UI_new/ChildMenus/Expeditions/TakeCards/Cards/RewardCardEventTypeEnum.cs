/*
 * Reward card event kinds, from BoomFinished (0) through Exchanged (6), in source order.
 */
namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards
{
    public enum RewardCardEventTypeEnum
    {
        BoomFinished,
        Clicked,
        CanShowRewardData,
        CanHideRewardData,
        Collected,
        Upgraded,
        Exchanged,
    }
}
