/*
 * Popup bit flags. Nothing is 0 and IsShopPopup is the only set bit.
 */
using System;

namespace Assets.Scripts.UI_new.Popups
{
    [Flags]
    public enum PopupFlags
    {
        Nothing = 0,

        IsShopPopup = 1 << 0,
    }
}
