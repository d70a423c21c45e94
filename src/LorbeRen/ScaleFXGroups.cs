/*
 * Byte-sized scale effect groups with explicit values 0 to 3.
 */
namespace LorbeRen
{
    public enum ScaleFXGroups: byte
    {
        MainBuilding = 0,
        Building     = 1,

        FullScale    = 2,
        NoScale      = 3
    }
}
