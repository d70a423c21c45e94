/*
 * Creates one finger object from FingerPrefab in Awake, keeps it across scene loads, and publishes
 * this component through the static instance so TutorFinger steps can move, rotate, relayer and
 * animate it. Visibility runs through the Animator's integer "State" parameter (FingerStates
 * values) and bool "Wiggle" parameter. The finger fades out whenever Tutor raises
 * OnManualStepUnload. If Awake stops early, instance is not assigned, and each member here checks
 * fingerTransform or fingerAnimator for null before use.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor
{
	// shows or hide finger (static object, need only one common for all steps)
	[DisallowMultipleComponent]
	public class TutorFingerCreator : MonoBehaviour
	{
		/// <summary>
		/// Assigned at the end of a successful Awake; a later creator that succeeds overwrites it.
		/// </summary>
		public static TutorFingerCreator instance { get; private set; }
		public GameObject FingerPrefab;

		private Transform fingerTransform { get; set; }
		private Animator fingerAnimator { get; set; }

		private int _stateParamHash;
		private int _wiggleParamHash;

		private void Awake()
		{
			if (FingerPrefab == null)
			{
				Error("FingerPrefab missing.");
				return;
			}

			GameObject fingerGo = Object.Instantiate(FingerPrefab);
			if(fingerGo == null)
			{
				Error("Can't instantiate FingerPrefab.");
				return;
			}

			fingerTransform = fingerGo.transform;
			fingerAnimator = fingerGo.GetComponent<Animator>(); 
			if (fingerAnimator == null)
			{
				Error("Animator not found.");
				return;
			}

			// This runs only after the prefab and its Animator are validated, so a broken finger
			// is not kept across loads.
			Object.DontDestroyOnLoad(fingerGo);

			_stateParamHash = Animator.StringToHash("State");
			_wiggleParamHash = Animator.StringToHash("Wiggle");
			fingerAnimator.enabled = true;

			// Removing before adding keeps a single subscription of this object's handler.
			Tutor.OnManualStepUnload -= HideFinger;
			Tutor.OnManualStepUnload += HideFinger;

			instance = this;

			// The finger starts hidden and inactive, and stays invisible until
			// EnableFingerGameobject activates it.
			SetState(FingerStates.HideImmediately);
			DisableFingerGameobject();
		}

		private void OnDestroy()
		{
			Tutor.OnManualStepUnload -= HideFinger;
		}

		private void Error(string msg)
		{
			Debug.LogError(GetType().Name + ": " + msg);
		}

		public void SetParent(Transform parent)
		{
			if(fingerTransform != null)
			{
				// worldPositionStays is true, so the finger keeps its world position under the new
				// parent.
				fingerTransform.SetParent(parent, true);
			}
		}

		public void ClearDontDestroyOnLoadFlag()
		{
			if(fingerTransform != null && fingerTransform.parent == null)
			{
				// Parenting under this object moves the finger into this object's scene. Detaching
				// it then leaves it as a root there, out of the DontDestroyOnLoad scene. This runs
				// only for a root finger.
				fingerTransform.SetParent(transform);
				fingerTransform.parent = null;
			}
		}

		public void SetPosition(Vector3 pos)
		{
			if (fingerTransform != null)
			{
				fingerTransform.position = pos;
			}
		}

		public void SetLocalPosition(Vector3 pos)
		{
			if (fingerTransform != null)
			{
				fingerTransform.localPosition = pos;
			}
		}

		// set layer & layers for children of FingerPrefab gameobject
		public void SetLayer(int layer)
		{
			if (fingerTransform != null)
			{
				fingerTransform.gameObject.layer = layer;
				// The returned transforms include the finger's own root, which was already set
				// above.
				Transform[] children = fingerTransform.GetComponentsInChildren<Transform>();
				foreach (Transform child in children)
				{
					child.gameObject.layer = layer;
				}
			}
		}

		public Vector3 GetPosition()
		{
			return fingerTransform != null ? fingerTransform.position : Vector3.zero;
		}

		/// <summary>
		/// These integers are written directly into the Animator's State parameter.
		/// </summary>
		public enum FingerStates
		{
			HideImmediately = -1,
			HideWithFadeOut = 0,
			ShowWithFadeIn = 1,
		}

		public void SetState(FingerStates state)
		{
			if (fingerAnimator != null)
			{
				fingerAnimator.SetInteger(_stateParamHash, (int)state);
			}
		}
		public void SetState(int state)	// for unity-editor
		{
			if (fingerAnimator != null)
			{
				fingerAnimator.SetInteger(_stateParamHash, state);
			}
		}
		public void SetWiggleState(bool state)
		{
			if (fingerAnimator != null)
			{
				fingerAnimator.SetBool(_wiggleParamHash, state);
			}
		}

		public void LookUp() { SetAngle(90); }
		public void LookDown() { SetAngle(-90); }
		public void LookLeft() { SetAngle(180); }
		public void LookRight() { SetAngle(0); }
		public void SetAngle(float angleZ)
		{
			if (fingerTransform != null)
			{
				// Example: LookUp passes 90, giving a z rotation of 180; LookRight passes 0,
				// giving 90.
				fingerTransform.eulerAngles = new Vector3(0, 0, angleZ + 90); // rotate 2d sprite from its normal right looking pose
			}
		}

		private void HideFinger()
		{
			// Handler for OnManualStepUnload; it fades out rather than hiding at once.
			SetState(FingerStates.HideWithFadeOut);
		}

		// need for correct alpha-fade
		public void EnableFingerGameobject()
		{
			if (fingerTransform != null)
			{
				fingerTransform.gameObject.SetActive(true);
			}
		}
		public void DisableFingerGameobject()
		{
			if (fingerTransform != null)
			{
				fingerTransform.gameObject.SetActive(false);
			}
		}
	}
}
