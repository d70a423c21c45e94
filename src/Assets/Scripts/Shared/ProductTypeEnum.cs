/*
 * Product kinds. None aliases Unknown at 0, and the rest count up implicitly from Coins (1) to
 * Premium (5).
 */
namespace Assets.Scripts.Shared
{
    public enum ProductTypeEnum
    {
        Unknown = 0,
        None = Unknown,
        Coins,
        Booster,
        Oil,
        Special,
        Premium
    }
}
