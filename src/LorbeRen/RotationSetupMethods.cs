/*
 * Byte-sized setup modes 0 to 3, plus CalculatedByObject at 200. Disabled is an alias for none, so
 * both equal 0.
 */
namespace LorbeRen
{
    public enum RotationSetupMethods : byte
    {
        none = 0,

        FixedAngle = 1,

        AnglePerSpawnerDirection = 2,
        RelativeToSpawnerAngle   = 3,

        CalculatedByObject = 200,

        Disabled = none,
    }
}
