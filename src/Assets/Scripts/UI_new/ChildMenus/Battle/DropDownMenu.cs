/*
 * Handlers for the battle screen's dot menu entries: each one opens its popup through the shared
 * popup manager and then logs which entry was used to analytics.
 */
using Core.Analytics;
using UnityEngine;

using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.Options;

namespace Assets.Scripts.UI_new.ChildMenus.Battle {
    public class DropDownMenu : MonoBehaviour {

        public void OpenPopupRatings() {
            GameCore.Instance.PopupManager.CreatePopup<PopupRatings>();
            GameCore.Instance.Analytics.LogDotMenuJump(DotMenuJumps.Ratings);
        }

        public void OpenPopupOptions() {
            GameCore.Instance.PopupManager.CreatePopup<PopupOptions>();
            GameCore.Instance.Analytics.LogDotMenuJump(DotMenuJumps.Options);
        }
    }
}
