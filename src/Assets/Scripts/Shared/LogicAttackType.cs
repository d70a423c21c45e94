/*
 * Attack kinds with explicit, non-contiguous values; 3 and 8 to 19 are unnamed, and the enum is
 * not a flags enum.
 */
namespace Assets.Scripts.Shared
{
    public enum LogicAttackType
    {
        None = 0,

        Melee = 1,

        RangeFlowTriangle = 2,
        RangeProjectile = 4,
        DropProjectile = 5,
        LightingWithCharge = 6,
        PassThroughProjectile = 7,

        AoeImpact = 20,
        CustomAoeImpact = 21,
        AoeImpactPeriodicBuff = 22
    }
}
