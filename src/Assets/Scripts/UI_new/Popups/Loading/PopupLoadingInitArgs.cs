/*
 * Holds the callback run when loading finishes and whether the popup then closes; closing defaults
 * to off.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.Loading 
{ 
public class PopupLoadingInitArgs : PopupInitArgs
    {
        public readonly Action Callback;

        public bool closeOnFinish;

        public PopupLoadingInitArgs(Action callback,bool closeOnFinish = false)
        {
            Callback = callback;
            this.closeOnFinish = closeOnFinish;
        }
    }
}
