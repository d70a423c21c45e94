/*
 * Byte-sized object kinds with COMMON at 0, SYM_WALK at 1 and FLYING at 2.
 */
namespace LorbeRen
{
    public enum ObjectTypes : byte
    {
        COMMON = 0,

        SYM_WALK = 1,

        FLYING = 2    
    }
}
