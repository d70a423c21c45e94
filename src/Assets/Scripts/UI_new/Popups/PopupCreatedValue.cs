namespace Assets.Scripts.UI_new.Popups
{
    /// <summary>
    /// The popup that PopupManager.CreatePopup returned, kept as a value by the caller.
    /// </summary>
    public struct PopupCreatedValue
    {
        public PopupBase Popup;

        public static implicit operator PopupCreatedValue(PopupBase popup)
        {
            return new PopupCreatedValue { Popup = popup };
        }
    }
}
