/*
 * Reward kinds with implicit values. Card is 0 and therefore the default.
 */
namespace Assets.Scripts.Shared
{
    public enum RewardType
    {
        Card,
        Premium,
        Oil,
        Coins
    }
}
