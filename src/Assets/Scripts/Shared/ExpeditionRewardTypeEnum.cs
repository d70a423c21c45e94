/*
 * Reward kinds; Unknown (0) is the default, then Coins, Premium and Card.
 */
namespace Assets.Scripts.Shared
{
    public enum ExpeditionRewardTypeEnum
    {
        Unknown,
        Coins,
        Premium,
        Card
    }
}
