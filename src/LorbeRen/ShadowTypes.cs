/*
 * Byte-sized shadow modes 0 to 3, where the default value 0 is OFF.
 */
namespace LorbeRen
{
    public enum ShadowTypes: byte
    {
        OFF    = 0,
        DEFAULT  = 1,
        SPOT = 2,
        SPRITE = 3
    }
}
