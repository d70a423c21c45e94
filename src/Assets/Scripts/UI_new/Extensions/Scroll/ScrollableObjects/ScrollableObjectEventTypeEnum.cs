namespace Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects
{
    /// <summary>
    /// ActivityStateChanged is the only event kind; VisibilityChanged and ActivityChanged are
    /// other names for it.
    /// </summary>
    public enum ScrollableObjectEventTypeEnum
    {
        ActivityStateChanged,
        VisibilityChanged = ActivityStateChanged,
        ActivityChanged = ActivityStateChanged
    }
}
