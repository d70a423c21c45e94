/*
 * Internal scroll axis. Horizontally is 0 and so is the default.
 */
namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    internal enum ScrollTypeEnum
    {
        Horizontally,
        Vertically
    }
}
