/*
 * Internal popup states. Opening is 0 and so is the default.
 */
namespace Assets.Scripts.UI_new.Popups.NewLeague
{
    internal enum StateTypeEnum
    {
        Opening,
        FastOpening,
        Opened
    }
}
