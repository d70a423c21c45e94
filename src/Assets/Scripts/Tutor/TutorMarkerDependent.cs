/*
 * Enables or disables this GameObject or its SpriteRenderer depending on whether the named tutor
 * marker is in MarkerState. The check runs on enable and, with CheckEveryUpdate, every LateUpdate.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor
{
	public class TutorMarkerDependent : MonoBehaviour
	{
		[Header("Marker condition:")]
		public string MarkerName;
		public TutorMarkedObject.StateTypes MarkerState;
		[Tooltip("By default condition is checked OnEnable()")]
		[ToggleComment("and set component state as well")] public bool CheckEveryUpdate; // check and set component state every frame

		[Header("Set state of dependent component:")]
		public ComponentTypes ComponentType;
		public ActionTypes ConditionIsTrue;
		public ActionTypes ConditionIsFalse;

		private SpriteRenderer _spriteRenderer;

		public enum ComponentTypes
		{
			GameObject,
			SpriteRenderer,
		}

		public enum ActionTypes
		{
			DoNothing,
			DisableComponent,
			EnableComponent,
		}

		private void OnEnable()
		{
			CheckCondition();
		}

		private void LateUpdate()
		{
			if (CheckEveryUpdate)
			{
				CheckCondition();
			}
		}

		private void CheckCondition()
		{
			if (TutorMarkedObject.VerifyState(MarkerState, MarkerName))
			{
				SetComponentState(ConditionIsTrue);
			}
			else
			{
				SetComponentState(ConditionIsFalse);
			}
		}

		private void SetComponentState(ActionTypes actionType)
		{
			// DoNothing leaves the current state untouched for that outcome.
			if (actionType == ActionTypes.DoNothing) return;

			switch (ComponentType)
			{
				case ComponentTypes.GameObject:
					// Any action other than EnableComponent deactivates the object.
					gameObject.SetActive(actionType == ActionTypes.EnableComponent);
					break;
				case ComponentTypes.SpriteRenderer:
					if (_spriteRenderer == null)
					{
						// The renderer is looked up once and cached. If none exists, the action is
						// ignored.
						_spriteRenderer = GetComponent<SpriteRenderer>();
					}
					if (_spriteRenderer != null)
					{
						_spriteRenderer.enabled = actionType == ActionTypes.EnableComponent;
					}
					break;
				default:
					break;
			}
		}
	}
}
