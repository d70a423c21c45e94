/*
 * Drives one section of the new-league popup through its open animation and then reports it as
 * opened. Subclasses start the animation in Open and later call OnFinished, which scrolls the
 * popup so this part comes into view before raising Opened. The scroll only happens when the popup
 * content is taller than the fixed 1920-unit screen height, and it happens at once otherwise.
 * IncreaseSpeed speeds up the Animator and shortens later scroll tweens, then gives subclasses a
 * hook.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	/// <summary>
	/// The section type is reported in every Opened event, so the popup can decide which section to
	/// open next.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public abstract class AnimatedPart : MonoBehaviour, IAnimatedPart
	{
		#region Inspector Vars

		[Header("General")] 
		[SerializeField] private AnimatedPartTypeEnum _animatedPartType;

		[Header("Animations")] 
		[SerializeField] private Animator _animator;
		
		[Header("Transforms")]
		[SerializeField] protected RectTransform PopupContent;
		[SerializeField] protected RectTransform PartContent;
		/// <summary>
		/// Sections placed above this one; their heights are added up to find how far to scroll.
		/// </summary>
		[SerializeField] private RectTransform[] _partsAbove;

		#endregion

		
		#region Events

		public event EventHandler<AnimatedPartEventArgs> Opened;

		#endregion
		

		#region Animator

		private const string AnimatorKeyOpen = "Open";
		private const string AnimatorKeySpeed = "Speed";
		private const float HighSpeed = 5f;

		private const float DefaultHideTime = 0.5f;
		private const float HighSpeedHideTime = 0.1f;

		/// <summary>
		/// Fixed height against which the popup content height is compared; no scroll happens while
		/// the content fits within it.
		/// </summary>
		private const float ScreenHeight = 1920f;

		#endregion
		
		
		#region Properties

		public AnimatedPartTypeEnum AnimatedPartType
		{
			get { return _animatedPartType; }
		}

		#endregion
		

		#region SetupMethods

		public virtual void Init(object args)
		{
			
		}

		public void IncreaseSpeed()
		{
			if (_animator != null)
			{
				// The Animator needs a float parameter named Speed for this call to affect
				// playback.
				_animator.SetFloat(AnimatorKeySpeed, HighSpeed);	
			}
			
			// Only scroll tweens started after this call use the shorter 0.1s time; a tween
			// already running keeps its length.
			CurrentHideTime = HighSpeedHideTime;
			ProtectedIncreaseSpeed();
		}

		protected virtual void ProtectedIncreaseSpeed()
		{
			
		}

		#endregion


		#region Open Close

		public abstract void Open();

		#endregion
		
		
		#region Utilities

		protected void PlayAnimationOpen()
		{
			if (_animator != null)
			{
				_animator.SetTrigger(AnimatorKeyOpen);
			}
		}
		
		protected void OnFinished()
		{
			HidePart();
		}
		
		protected virtual void OnAnimationOpenFinished()
		{
			
		}
		
		protected virtual void OnAnimationCloseFinished()
		{
			
		}

		private void OnOpened()
		{
			EventHandler<AnimatedPartEventArgs> h = Opened;
			if (h != null)
			{
				h(this, new AnimatedPartEventArgs(_animatedPartType));
			}
		}

		#endregion
		
		
		#region Hide Part

		/// <summary>
		/// Duration of the next scroll tween, 0.5s until IncreaseSpeed lowers it.
		/// </summary>
		protected float CurrentHideTime = DefaultHideTime;

		private void HidePart()
		{
			Vector2 popupContentSizeDelta = PopupContent.sizeDelta;
			if (popupContentSizeDelta.y <= ScreenHeight)
			{
				OnOpened();
				return;
			}
			
			// The target y is the height above this part plus the part's own height, clamped so
			// the content never scrolls past its bottom. For example, content 3000 tall, parts
			// above 600 and this part 500 give 1100, clamped to 3000 - 1920 = 1080.
			Vector2 to = new Vector2(0f, Mathf.Clamp(GetheightOfPartsAbove() + PartContent.sizeDelta.y, 0, popupContentSizeDelta.y - ScreenHeight));
            // Opened is raised only when the tween completes, so the next section waits until the
            // scroll has finished.
            DOTween.To(() => PopupContent.anchoredPosition, x => PopupContent.anchoredPosition = x, to, CurrentHideTime)
                .OnComplete(OnOpened);
		}

		private float GetheightOfPartsAbove()
		{
			float height = 0f;
			for (int i = 0; i < _partsAbove.Length; i++)
			{
				height += _partsAbove[i].sizeDelta.y;
			}
			
			return height;
		}

		#endregion

		
	}
}
