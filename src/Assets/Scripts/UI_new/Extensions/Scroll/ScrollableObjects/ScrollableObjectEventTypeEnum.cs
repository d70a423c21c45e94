namespace Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects
{
    /// <summary>
    /// ActivityStateChanged is the only event kind.
    /// </summary>
    public enum ScrollableObjectEventTypeEnum
    {
        ActivityStateChanged
    }
}
