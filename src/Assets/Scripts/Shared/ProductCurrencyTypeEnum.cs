/*
 * Currency kinds for products. None and Unknown are the same value, 0, which is the default.
 */
namespace Assets.Scripts.Shared
{
    public enum ProductCurrencyTypeEnum
    {
        Unknown = 0,
        None = Unknown,
        Premium = 1,
        Coins = 2,
        External = 3
    }
}
