/*
 * Three buff enums: activity, effect and quality.
 */
namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Values start at 1, so default(BuffActivityTypeEnum), which is 0, matches no named member.
    /// </summary>
    public enum BuffActivityTypeEnum
    {
        Passive = 1,
        Active = 2
    }

    public enum BuffEffectTypeEnum
    {
        CanNotDoSpecialAction = 0,
        CanNotAttack = 1,
        CanNotMove = 2,
        MovementSpeed = 3,
        AttackDamage = 4,
        AttackPeriod = 5,
        DamageReduction = 6
    }

    public enum BuffQualityTypeEnum
    {
        Positive,
        Negative
    }
}
