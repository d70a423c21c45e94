/*
 * Combat outcome; Win is 0, so an unset value reads as Win.
 */
namespace Assets.Scripts.Shared
{
    public enum CombatResultTypeEnum
    {
        Win,
        Lose,
        Draw
    }
}
