/*
 * Jump effect parameters: altitude, duration and an integer trajectory selector.
 */
namespace Assets.Scripts.Shared
{
    public struct AnimatorData_PlayJumpFX
    {
        public AnimatorActions Action;
        public float Altitude;
        public float Duration;
        public int JumpTrajectory;
    }
}
