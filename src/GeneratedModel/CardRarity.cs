/*
 * Byte-sized rarity levels with explicit values, from Common at 0 to Legendary at 3.
 */
namespace GeneratedModel
{
    public enum CardRarity : byte
    {
        Common = 0,
        Rare = 1,
        Epic = 2,
        Legendary = 3
    }
}
