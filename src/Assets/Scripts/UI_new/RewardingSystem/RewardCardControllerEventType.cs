/*
 * Reward card events, from AppearFinished (0) through Collected (6), in source order.
 */
namespace Assets.Scripts.UI_new.RewardingSystem
{
    public enum RewardCardControllerEventType
    {
        AppearFinished,
        Closed,
        Clicked,
        Selected,
        Opened,
        Returned,
        Collected
    }
}
