/*
 * Summon triggers numbered 1 to 4, plus OnAoeImpact at 20, the same value as in
 * LogicBuffCondition.
 */
namespace Assets.Scripts.Shared
{
    public enum LogicSummonCondition
    {
        None = 0,

        OnDeployOnce = 1,
        OnDeployWithInterval = 2,

        OnProjectileExplode = 3,
        OnHalfLife = 4,

        OnAoeImpact = 20
    }
}
