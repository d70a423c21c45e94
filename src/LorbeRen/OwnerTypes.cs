/*
 * Byte-sized owner kinds 0 to 2. Player is an alias for PLAYER, so both equal 0.
 */
namespace LorbeRen
{
    public enum OwnerTypes : byte
    {
        PLAYER = 0,
        ENEMY  = 1,
        GameObject = 2,

        Player = PLAYER,
    }
}
