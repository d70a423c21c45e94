/*
 * Opens the popup's new-island entries one after another. Once the section's open animation ends,
 * the first island opens. Each island's Opened event starts a scroll tween that lifts the popup
 * content by 800 units. The scroll also adds the title group's height before the second island,
 * and the next island opens when the tween completes. After the last island reports opened, the
 * section calls OnFinished and clears its list. Init must be given the islands list so that it can
 * subscribe to each island.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	public class AnimatedPartIslands : AnimatedPart
    {
		#region Inspector Vars

		[Header("AnimatedPartIslands")]
		[SerializeField] private RectTransform _titleGroupRectTransform;

		#endregion


		#region Vars

		private List<NewIsland> _islands;

		private int _currentOpeningIsland;
		private bool _movingPopupContent;
		/// <summary>
		/// Scroll target that is kept so a speed-up can restart an in-flight tween toward the same
		/// position.
		/// </summary>
		private Vector2 _contentMoveTarget;

		#endregion


		#region Setup Methods

		public override void Init(object args)
		{
			_islands = args as List<NewIsland>;
			if (_islands != null)
			{
				for (int i = 0; i < _islands.Count; i++)
				{
					// Subscribing happens here, so islands added to the list after Init would
					// never move the sequence forward.
					_islands[i].Opened += OnIslandOpened;
				}
			}
		}

		#endregion


		#region Open Close

		public override void Open()
		{
			PlayAnimationOpen();
		}

		protected override void ProtectedIncreaseSpeed()
		{
			if (_movingPopupContent)
			{
				// A scroll already running is killed and restarted toward the same target, so it
				// now uses the shortened hide time.
				MoveContentBeforShowNewIsland();
			}

			for (int i = 0; i < _islands.Count; i++)
			{
				_islands[i].IncreaseSpeed();
			}
		}

		protected override void OnAnimationOpenFinished()
		{
			OpenNextIsland();
		}

		private void OnIslandOpened(object sender, EventArgs e)
		{
			// _currentOpeningIsland already points past the island that just opened; a valid index
			// means another island is waiting.
			if (_currentOpeningIsland >= 0 && _currentOpeningIsland < _islands.Count)
			{
				MoveContentBeforShowNewIsland();
				return;
			}

			Finish();
		}

		private void MoveContentBeforShowNewIsland()
		{
			// Kills any earlier tween with this GameObject as its id, so a restarted scroll does
			// not run twice.
			DOTween.Kill(gameObject);
			
			float topOffset = 0f;
			// The index is 1 only before the second island opens, so the title group's height is
			// added to that first scroll alone.
			if (_currentOpeningIsland == 1)
			{
				topOffset = _titleGroupRectTransform.sizeDelta.y;
			}

			Vector2 to = _movingPopupContent
				? _contentMoveTarget
				: PopupContent.anchoredPosition + new Vector2(0f, 800f + topOffset);
			_contentMoveTarget = to;
			DOTween.To(() => PopupContent.anchoredPosition, x => PopupContent.anchoredPosition = x, to, CurrentHideTime)
				.SetId(gameObject)
				.OnComplete(OnContentMoved)
				.SetEase(Ease.InSine);
			
			// The flag is set after the tween starts so that the ternary above still computes a
			// fresh target for a new scroll.
			_movingPopupContent = true;
		}

		private void OnContentMoved()
		{
			_movingPopupContent = false;
			OpenNextIsland();
		}

		private void OpenNextIsland()
		{
			_islands[_currentOpeningIsland].Open();
			// The index is advanced after Open, so it always names the next island to open.
			_currentOpeningIsland++;
		}
		
		private void Finish()
		{
			OnFinished();
			_islands.Clear();
		}
		
		#endregion
    }
}
