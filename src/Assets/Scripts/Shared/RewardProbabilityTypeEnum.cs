/*
 * Grades reward probability with explicit values 0 to 4. Never, being 0, is the default.
 */
namespace Assets.Scripts.Shared
{
    public enum RewardProbabilityTypeEnum
    {
        Never = 0,
        Frequent = 1,
        Occasional = 2,
        Rare = 3,
        UltraRare = 4
    }
}
