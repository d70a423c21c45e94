/*
 * Byte-sized playback states, where the default value 0 is STOPPED.
 */
namespace LorbeRen
{
    public enum PlayStates : byte
    {
        STOPPED = 0,
        PAUSED  = 1,
        PLAYING = 2,
    }
}
