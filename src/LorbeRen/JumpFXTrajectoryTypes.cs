/*
 * Byte-sized jump effect trajectory kinds with explicit values 0 to 2.
 */
namespace LorbeRen
{
    public enum JumpFXTrajectoryTypes: byte
    {
        FallFromAltitudeToGround = 0,
        JumpFromGroundToAltitudeAndBack = 1,
        JumpOutFromProductionBuilding = 2
    }
}
