/*
 * Offset directions, numbered Unknown 0, Horizontal 1, Vertical 2 and Both 3. Both equals
 * Horizontal | Vertical numerically, although the enum has no Flags attribute.
 */
namespace Assets.Scripts.Shared
{
    public enum TransformOffsetDirectionTypeEnum
    {
        Unknown = 0,
        Horizontal,
        Vertical,
        Both
    }
}
