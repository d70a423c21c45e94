/*
 * Byte-sized scale effect kinds 0 to 3, with Custom set apart at 64.
 */
namespace LorbeRen
{
    public enum ScaleFXTypes: byte
    {
        Damage       = 0,
        Landing      = 1,
        Produced     = 2,
        Factory      = 3,

        Custom = 64
    }
}
