/*
 * Byte-sized reward kinds with explicit values, from Coins at 0 to Card at 3.
 */
namespace GeneratedModel
{
    public enum RewardType : byte
    {
        Coins = 0,
        Oil = 1,
        Premium = 2,
        Card = 3
    }
}
