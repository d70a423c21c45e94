/*
 * Speed grades None (0) to VeryFast (4); the explicit values rise with the speed.
 */
namespace Assets.Scripts.Shared
{
    public enum MenuCardMovementSpeedType
    {
        None = 0,
        Slow = 1,
        Medium = 2,
        Fast = 3,
        VeryFast = 4
    }
}
