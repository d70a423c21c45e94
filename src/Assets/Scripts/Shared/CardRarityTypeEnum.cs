/*
 * Rarities ordered from Common to Legendary, with values 0 to 3.
 */
namespace Assets.Scripts.Shared
{
    //cards rarity
    public enum CardRarityTypeEnum
    {
        Common,
        Rare,
        Epic,
        Legendary
    }
}
