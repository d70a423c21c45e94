/*
 * Three byte-sized actions. DoNothing is an alias for NoAction, so both equal 0.
 */
namespace LorbeRen
{
    public enum OnDirChangeActions : byte
    {
        NoAction   = 0,
        Reposition = 1,

        Respawn = 2,

        DoNothing = NoAction
    }
}
