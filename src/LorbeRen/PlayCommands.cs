/*
 * Byte-sized play commands in three value groups: 0 to 3, 7 to 9 and 13 to 15. A default value is
 * 0, which means PLAY_from_start; none is 15.
 */
namespace LorbeRen
{
    public enum PlayCommands : byte
    {
        PLAY_from_start = 0,

        PLAY_to_end_and_STOP  = 1,
        PLAY_to_end_and_PAUSE = 2,

        PLAY_to_start_and_PAUSE = 3,

        STOP   = 7,
        PAUSE  = 8,
        RESUME = 9,

        JUMP_to_end_and_PAUSE = 13,
        JUMP_to_start_and_PAUSE = 14,

        none = 15,
    }
}
