/*
 * Drives the one shared finger owned by TutorFingerCreator from a per-step object. Each LateUpdate
 * copies this object's position to the finger, either directly or eased over the drag window,
 * applies any deferred show, and advances a local clock by Tutor.tutorDeltaTime. Move tweens this
 * object itself from default to target position, and optionally scale, and the finger follows it.
 * When the move tween completes, the finger fades out; after _restartDuration seconds RestartMove
 * replays the tweens, looping until Move, Rewind or Stop clears the flag. Move, Rewind and Stop
 * call TutorFingerCreator.instance without a null check, so that instance must exist first.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Tutor
{
	// show animated finger as visual indicator of requested action
	[DisallowMultipleComponent]
	public class TutorFinger : MonoBehaviour
	{
		[Header("Dragging")]
		[HelpboxAttribute("Enable this option to move finger smoothly from its current position to position of this gameobject. NOTE: Dragging is ignored if Predefined Movement is enabled.", HelpboxAttribute.Icon.Info)]
		[SerializeField] private bool _dragFinger;
		[SerializeField] private Ease _dragEase;
		[SerializeField] private float _dragDelay;
		[SerializeField] private float _dragDuration;

		[Header("Predefined Movement")]
		[SerializeField] private bool _moveFinger;
		[SerializeField] private Ease _moveEase;
		[SerializeField] private Vector3 _defaultPosition;
		[SerializeField] private Vector3 _targetPosition;
		[SerializeField] private float _duration;
		[SerializeField] private float _restartDuration;

		[Header("Predefined Scaling")]
		[SerializeField] private bool _scaleGameObject;
		[SerializeField] private Ease _scaleEase;
		[SerializeField] private Vector3 _defaultScale;
		[SerializeField] private Vector3 _targetScale;
		[SerializeField] private float _scaleDuration;

		[Header("Options")]
		[Tooltip("Seconds to wait before switching finger to state 1 (visible)")]
		[SerializeField] private float _fingerShowDelay;

		[Tooltip("Seconds to keep current finger position (ignore gameobject position)")]
		[SerializeField] private float _positioningDelay;

		/// <summary>
		/// Both tweeners are built in Move with auto-kill off, so they survive completion and
		/// RestartMove can rewind and replay them.
		/// </summary>
		private Tweener _moveTweener;
		private Tweener _scaleTweener;

		private bool _needRestartMove;
		private float _restartMoveTime;
		/// <summary>
		/// Tutor-time seconds since this component began updating; nothing here resets it, so all
		/// delays below are measured from that start.
		/// </summary>
		private float _localTime;

		private bool _useFingerShowDelay;

		private void LateUpdate()
		{
			if (_needRestartMove)
			{
				// Example with _restartDuration 1 and 0.4 s frames: the counter goes 0, 0.4, 0.8,
				// 1.2, and on the next frame 1.2 > 1 triggers the restart.
				if (_restartMoveTime <= _restartDuration)
				{
					_restartMoveTime += Tutor.tutorDeltaTime;
				}
				else
				{
					// restart rewind & play sequence
					_restartMoveTime = 0;
					RestartMove();
				}
			}

			bool isupdateFingerPosition = !_moveFinger && _dragFinger; // dragging enabled AND predefined movement disabled
			isupdateFingerPosition &= _dragDuration > 0;
			// Example with _dragDelay 0.5 and _dragDuration 1: the drag window is _localTime in
			// [0.5, 1.5). Before 0.5 the finger stays put; from 1.5 on, the else branch snaps it
			// to this object every frame.
			isupdateFingerPosition &= _dragDelay + _dragDuration > _localTime;
			isupdateFingerPosition &= TutorFingerCreator.instance != null;
			if (isupdateFingerPosition)
			{
				// smoothly transform finger pos to this gameobject pos
				if (_localTime >= _dragDelay)
				{
					// The start point is the finger's live position each frame, so every frame
					// closes an eased fraction of the remaining gap rather than following a fixed
					// path.
					float t = (_localTime - _dragDelay) / _dragDuration;
					float easeT = DOVirtual.EasedValue(0, 1, t, _dragEase);

					Vector3 fingerCurrentPos = TutorFingerCreator.instance.GetPosition();
					Vector3 destinationPos = gameObject.transform.position;

					SetPosition(Vector3.Lerp(fingerCurrentPos, destinationPos, easeT));
				}
			}
			else
			{
				// SetPosition still ignores this until _positioningDelay has passed.
				SetPosition(gameObject.transform.position);
			}

			if (_useFingerShowDelay)
			{
				// This is measured against _localTime, not time since SetState, so a show
				// requested after _fingerShowDelay has already elapsed fires on the next
				// LateUpdate.
				if (_localTime >= _fingerShowDelay)
				{
					// show finger after fingerShowDelay
					_useFingerShowDelay = false;
					if (TutorFingerCreator.instance != null)
					{
						TutorFingerCreator.instance.SetState(TutorFingerCreator.FingerStates.ShowWithFadeIn);
					}
				}
			}

			// The clock advances after the checks, so the first frame runs with _localTime 0.
			_localTime += Tutor.tutorDeltaTime;
		}

		// instantly rewind finger & move to default position
		public void Rewind()
		{
			_needRestartMove = false;
			gameObject.transform.position = _defaultPosition;
			gameObject.transform.localScale = _defaultScale;
			// Move tags its tweens with this gameObject as id, so this kills both the move and
			// scale tweens.
			DOTween.Kill(gameObject);
			SetState(TutorFingerCreator.FingerStates.HideWithFadeOut);
			TutorFingerCreator.instance.SetWiggleState(true);
		}

		public void SetPosition(Vector3 pos)
		{
			if (_localTime < _positioningDelay) return;
			if (TutorFingerCreator.instance != null)
			{
				TutorFingerCreator.instance.SetPosition(pos);
			}
		}

		public void SetState(TutorFingerCreator.FingerStates state)
		{
			// Only ShowWithFadeIn with a positive delay is deferred. Any other state, including a
			// show with delay 0, is sent at once and cancels a pending deferred show.
			_useFingerShowDelay = state == TutorFingerCreator.FingerStates.ShowWithFadeIn && _fingerShowDelay > 0;
			if (!_useFingerShowDelay)
			{
				if (TutorFingerCreator.instance != null)
				{
					TutorFingerCreator.instance.SetState(state);
				}
			}
		}

		/// <summary>
		/// Ints map to FingerStates by value: -1, 0 and 1.
		/// </summary>
		public void SetState(int state) { SetState((TutorFingerCreator.FingerStates)state); }	// for unity-editor

		public void Move()
		{
			_needRestartMove = false;
			TutorFingerCreator.instance.SetWiggleState(false);
			SetState(TutorFingerCreator.FingerStates.ShowWithFadeIn);
			gameObject.transform.position = _defaultPosition;
			gameObject.transform.localScale = _defaultScale;
			DOTween.Kill(gameObject);
			// SetUpdate(true) runs the tween regardless of Time.timeScale, and it starts after a
			// 0.5 s delay. Only this tween has OnComplete, so the restart loop is driven by the
			// move alone.
			_moveTweener = DOTween.To(() => { return gameObject.transform.position; }, x => { gameObject.transform.position = x; }, _targetPosition, _duration)
				.OnComplete(OnMoveTweenCompleted)
				.SetId(gameObject)
				.SetUpdate(true)
				.SetDelay(0.5f)
				.SetAutoKill(false)
				.SetEase(_moveEase);

			if (_scaleGameObject)
			{
				_scaleTweener = DOTween.To(() => { return gameObject.transform.localScale; }, x => { gameObject.transform.localScale = x; }, _targetScale, _scaleDuration)
					.SetId(gameObject)
					.SetUpdate(true)
					.SetDelay(0.5f)
					.SetAutoKill(false)
					.SetEase(_scaleEase);
			}
		}

		// instantly rewind finger & hide it
		public void Stop()
		{
			_needRestartMove = false;
			SetState(TutorFingerCreator.FingerStates.HideImmediately);
			TutorFingerCreator.instance.SetWiggleState(true);
			DOTween.Kill(gameObject);
			gameObject.transform.position = _defaultPosition;
			// A zero scale leaves this object invisible until Move or Rewind restores
			// _defaultScale.
			gameObject.transform.localScale = Vector3.zero;
		}

		private void OnMoveTweenCompleted()
		{
			SetState(TutorFingerCreator.FingerStates.HideWithFadeOut);
			// This only raises the flag; LateUpdate counts out _restartDuration before replaying.
			_needRestartMove = true;
		}

		private void RestartMove()
		{
			_needRestartMove = false;
			// Rewinding to the start before Play lets each loop replay from _defaultPosition.
			_moveTweener.Rewind();
			_moveTweener.Play();

			if (_scaleGameObject)
			{
				_scaleTweener.Rewind();
				_scaleTweener.Play();
			}

			SetState(TutorFingerCreator.FingerStates.ShowWithFadeIn);
		}

		public void LookUp() { TutorFingerCreator.instance.LookUp(); }
		public void LookDown() { TutorFingerCreator.instance.LookDown(); }
		public void LookLeft() { TutorFingerCreator.instance.LookLeft(); }
		public void LookRight() { TutorFingerCreator.instance.LookRight(); }
		public void SetAngle(float angleZ) { TutorFingerCreator.instance.SetAngle(angleZ); }
		public void SetAngleIfScreen9x16(float angleZ)
		{
			float aspectRatio = (float)ScreenResolution.width / (float)ScreenResolution.height;
			// Example: 1080x1920 gives 0.5625 and the angle is applied; 1536x2048 gives 0.75 and
			// it is skipped.
			if (aspectRatio < 0.61875f)
			{
				TutorFingerCreator.instance.SetAngle(angleZ);
			}
		}
	}
}
