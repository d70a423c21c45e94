/*
 * Lets tutor steps switch the main menu by marker name. GotoMenu resolves the target MenuChild
 * through MarkerRegistry, then finds ScrollToChild on the "MenuRoot_ScrollRect" marker and jumps
 * to that child. OpenRunningExpedition reuses the same lookup for the expeditions menu and asks it
 * to open the running expedition. Each failed lookup logs an error prefixed with the class name
 * and returns without acting.
 */
using Assets.Scripts.TweenWrap;
using Assets.Scripts.UI_new.ChildMenus;
using Assets.Scripts.UI_new.ChildMenus.Expeditions;
using Assets.Scripts.UI_new.Extensions.Scroll;
using UnityEngine;
using MenuChild = Assets.Scripts.UI_new.ChildMenus.MenuChild;

namespace Assets.Scripts.Tutor
{
    // goto childmenu using only BasicMenu ScrollToChild
    public class TutorMenuNavigator : MonoBehaviour
    {
        public void MenuCards()
        {
            GotoMenu("MenuRoot_MenuCards");
        }
        public void MenuBattle()
        {
            GotoMenu("MenuRoot_MenuBattle");
        }
        public void MenuExpeditions()
        {
            GotoMenu("MenuRoot_MenuExpeditions");
        }

        public void OpenRunningExpedition()
        {
            // When no expedition is running, this returns silently without logging.
            if (!TutorStepActions.IsExpeditionRunning()) return;
            MenuChild menuChild = GetMenuChild("MenuRoot_MenuExpeditions");
            if(menuChild == null) return;
            // The marked MenuChild must actually be a MenuExpeditions; any other MenuChild logs an
            // error.
            MenuExpeditions menuExpeditions = menuChild as MenuExpeditions;
            if (menuExpeditions == null)
            {
                Error("Can't OpenRunningExpedition: component not found.");
                return;
            }
            menuExpeditions.OpenExpeditionInTutor();
        }

        private void GotoMenu(string menuMarkerName)
        {
            MenuChild menuChild = GetMenuChild(menuMarkerName);
            // GetMenuChild has already logged the reason.
            if (menuChild == null) return;

			// first find ScrollRect object
			string scrollRectMarkerName = "MenuRoot_ScrollRect";
			Marker scrollRectObject = MarkerRegistry.GetMarker(scrollRectMarkerName);
			if (scrollRectObject == null || scrollRectObject.GameObject == null)
			{
				Error("Can't find marked object: " + scrollRectMarkerName);
				return;
			}
			// Only the marked object itself is searched, not its children.
			ScrollToChild scrollToChild = scrollRectObject.GameObject.GetComponent<ScrollToChild>();
			if(scrollToChild == null)
			{
				Error("Can't find ScrollToChild component on marked object:" + scrollRectMarkerName);
				return;
			}

			scrollToChild.JumpToChildMenu(menuChild);
		}

		/// <summary>
		/// Returns null after logging when the marker is unregistered, its object is gone, or it
		/// has no MenuChild component.
		/// </summary>
		private MenuChild GetMenuChild(string name)
		{
			Marker menu = MarkerRegistry.GetMarker(name);
			if (menu == null || menu.GameObject == null)
			{
				Error("Can't find marked object: " + name);
				return null;
			}
			MenuChild menuChild = menu.GameObject.GetComponent<MenuChild>();
			if (menuChild == null)
			{
				Error("Can't find MenuChild component on marked object:" + menu);
				return null;
			}
			return menuChild;
		}

		private void Error(string msg)
        {
            Debug.LogError(GetType().Name + ": " + msg);
        }
	}
}
