using Assets.Scripts.TweenWrap;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutor
{
	// enable or disable scroll animation during movement (to prevent shaking in step: Swipe_to_any_menu_CardCollection, maybe in other steps as well)
	public class TutorScrollRectInertia : MonoBehaviour
	{
		[Header("Specify ScrollRect markers and inertia state:")]
		public ScrollRectParams[] Settings;

		[global::System.Serializable]
		public class ScrollRectParams
		{
			public string ScrollRectMarker;
			public bool Inertia;
		}

		/// <summary>
		/// Entries with an empty marker name or no ScrollRect are skipped.
		/// </summary>
		public void Apply()
		{
			foreach (var item in Settings)
			{
				if(!string.IsNullOrEmpty(item.ScrollRectMarker))
				{
					ScrollRect component = GetScrollRect(item.ScrollRectMarker);
					if(component == null)
					{
						continue;
					}
					component.inertia = item.Inertia;
				}
			}
		}

		private ScrollRect GetScrollRect(string markerName)
		{
			Marker m = MarkerRegistry.GetMarker(markerName);
			return m != null ? m.GameObject.GetComponent<ScrollRect>() : null;
		}
	}
}
