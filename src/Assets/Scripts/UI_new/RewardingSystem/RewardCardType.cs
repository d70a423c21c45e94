/*
 * Reward card kinds: Loyalty (0, the default) and Expedition (1).
 */
namespace Assets.Scripts.UI_new.RewardingSystem
{
    public enum RewardCardType
    {
        Loyalty,
        Expedition,
    }
}
