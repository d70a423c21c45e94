/*
 * Watches this object's transform and calls TutorScreenMask.SetDirty when any selected property
 * changes, and also on enable and disable. Each check stores the new value, so one change marks
 * the mask dirty only once.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor
{
	// mark ScreenMask as dirty if our gameobject changes its params
	public class TutorMaskUpdater : MonoBehaviour
	{
		[Header("Checking parameters")]
		[SerializeField] private bool _localPosition;
		[SerializeField] private bool _position;
		[SerializeField] private bool _localRotation;
		[SerializeField] private bool _rotation;
		[SerializeField] private bool _localScale;
		[SerializeField] private bool _scale;
		
		/// <summary>
		/// The caches start at zero vectors and an all-zero quaternion, so the first LateUpdate
		/// usually reports a change for each enabled check.
		/// </summary>
		private Vector3 _oldLocalPosition;
		private Vector3 _oldPosition;

		private Quaternion _oldLocalRotation;
		private Quaternion _oldRotation;

		private Vector3 _oldLocalScale;
		private Vector3 _oldScale;

		private void LateUpdate()
		{
			// Several properties changing in one frame each call SetDirty separately.
			CheckLocalPosition();
			CheckPosition();
			CheckLocalRotation();
			CheckRotation();
			CheckLocalScale();
			CheckScale();
		}

		private void CheckLocalPosition()
		{
			if (_localPosition && _oldLocalPosition != gameObject.transform.localPosition)
			{
				_oldLocalPosition = gameObject.transform.localPosition;
				TutorScreenMask.SetDirty();
			}
		}
		private void CheckPosition()
		{
			if (_position && _oldPosition != gameObject.transform.position)
			{
				_oldPosition = gameObject.transform.position;
				TutorScreenMask.SetDirty();
			}
		}

		private void CheckLocalRotation()
		{
			if (_localRotation && _oldLocalRotation != gameObject.transform.localRotation)
			{
				_oldLocalRotation = gameObject.transform.localRotation;
				TutorScreenMask.SetDirty();
			}
		}
		private void CheckRotation()
		{
			if (_rotation && _oldRotation != gameObject.transform.rotation)
			{
				_oldRotation = gameObject.transform.rotation;
				TutorScreenMask.SetDirty();
			}
		}

		private void CheckLocalScale()
		{
			if (_localScale && _oldLocalScale != gameObject.transform.localScale)
			{
				_oldLocalScale = gameObject.transform.localScale;
				TutorScreenMask.SetDirty();
			}
		}
		private void CheckScale()
		{
			// lossyScale is the world scale, so this also catches scale changes inherited from
			// parents.
			if (_scale && _oldScale != gameObject.transform.lossyScale)
			{
				_oldScale = gameObject.transform.lossyScale;
				TutorScreenMask.SetDirty();
			}
		}

		private void OnEnable()
		{
			// Enabling and disabling mark the mask dirty without comparing any values.
			TutorScreenMask.SetDirty();
		}

		private void OnDisable()
		{
			TutorScreenMask.SetDirty();
		}
	}
}
