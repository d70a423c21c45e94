/*
 * Popup shown when there is no connection. It closes by firing the Animator's "close" trigger, and
 * OnAnimationCloseEnd then closes the popup itself.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.NoConnection
{
    public class PopupNoConnection : PopupBase
    {
        Animator animator;

        protected override void OnInit(PopupInitArgs args)
        {
			// CloseWithDelay relies on this Animator, so OnInit must run before it.
			animator = GetComponent<Animator>();
        }

        protected override void SelfClose() {}

		public void CloseWithDelay()
		{
			animator.SetTrigger("close");
        }
		public void OnAnimationCloseEnd()
		{
			Close();
        }
    }
}
