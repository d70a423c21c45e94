/*
 * Resource kinds. None aliases Unknown (0), so Oil is 1, Coins is 2 and Premium is 3.
 */
namespace Assets.Scripts.Shared
{
    public enum ResourceTypeEnum
    {
        Unknown = 0,
        None = Unknown,
        Oil,
        Coins,
        Premium
    }
}
