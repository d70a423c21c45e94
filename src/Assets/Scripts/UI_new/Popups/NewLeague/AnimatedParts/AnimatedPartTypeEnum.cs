/*
 * Animated part kinds, from League (0) through ButtonClose (3).
 */
namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
    public enum AnimatedPartTypeEnum
    {
        League,
        Islands,
        Cards,
        ButtonClose
    }
}
