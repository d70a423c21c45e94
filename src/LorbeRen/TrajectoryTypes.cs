/*
 * Byte-sized trajectory shapes with values 0 to 6 and CURVE at 10. The default value 0 is LINEAR.
 */
namespace LorbeRen
{
    public enum TrajectoryTypes : byte
    {
        LINEAR = 0,
        HALF_SINE = 1,

        PARABOLIC       = 2,
        ParabolicSharpUp   = 3,
        ParabolicSharpDown = 4,
        ParabolicSlowUp    = 5,
        ParabolicSlowDown  = 6,

        CURVE = 10
    }
}
