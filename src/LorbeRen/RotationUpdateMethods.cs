/*
 * Names shared with RotationSetupMethods keep the same byte values. Value 1 has no member here,
 * and Disabled is an alias for none.
 */
namespace LorbeRen
{
    public enum RotationUpdateMethods : byte
    {
        none = 0,

        AnglePerSpawnerDirection = 2,
        RelativeToSpawnerAngle   = 3,

        TurnsPerSecond = 4,

        SineWave       = 5,

        CalculatedByObject = 200,

        Disabled = none,
    }
}
