/*
 * Play snaps the marked RectTransform's anchored y to a start value, then tweens it to
 * DestinationY after Delay. The tween runs in late update, independent of time scale.
 */
using Assets.Scripts.TweenWrap;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Tutor
{
	public class TutorScrollMenuCards : MonoBehaviour
	{
		public string MarkerName;
		public float Delay;
		public float DestinationY;		// tween destination
		public float Duration = 1.0f;
		public Ease Ease = Ease.Linear;
		public float ViewHeight = 1920;	// portrait height

		public bool UseContentCurrentPosY; // try to keep content y-pos as is

		public void Play()
		{
			Marker scrollRectMarker = MarkerRegistry.GetMarker(MarkerName);

			if(scrollRectMarker == null || scrollRectMarker.RectTransform == null)
			{
				// A missing marker or RectTransform makes Play do nothing, with no log.
				return;
			}

			RectTransform rectTransform = scrollRectMarker.RectTransform;

			// Without UseContentCurrentPosY, the start is content height minus ViewHeight.
			// Example: 2900 − 1920 = 980.
			float posDestY = UseContentCurrentPosY ? rectTransform.anchoredPosition.y : rectTransform.rect.height - ViewHeight;
			Vector2 pos = rectTransform.anchoredPosition;
			pos.y = posDestY;
			rectTransform.anchoredPosition = pos;

			rectTransform
				.DOAnchorPosY(DestinationY, Duration)
				.SetEase(Ease)
				.SetUpdate(UpdateType.Late, true)
				.SetDelay(Delay);
		}
	}
}
