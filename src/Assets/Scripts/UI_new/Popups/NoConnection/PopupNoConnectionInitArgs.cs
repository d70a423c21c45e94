/*
 * The no-connection popup takes no init arguments; this class adds no members.
 */
namespace Assets.Scripts.UI_new.Popups.NoConnection
{
    public class PopupNoConnectionInitArgs : PopupInitArgs
    {
    }
}
