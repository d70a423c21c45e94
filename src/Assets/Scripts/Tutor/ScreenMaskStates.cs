/*
 * Screen mask states. Off is 0 and so is the default, and KeepCurrent is 2.
 */
namespace Assets.Scripts.Tutor
{
    public enum ScreenMaskStates
    {
        Off,
        Enabled,
        KeepCurrent
    }
}
