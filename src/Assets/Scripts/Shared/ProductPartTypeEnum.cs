/*
 * Kinds of product part, with Unknown as 0 and explicit values 1 to 4 after it.
 */
namespace Assets.Scripts.Shared
{
    public enum ProductPartTypeEnum
    {
        Unknown = 0,
        Coins = 1,
        Cards = 2,
        Oil = 3,
        Premium = 4
    }
}
