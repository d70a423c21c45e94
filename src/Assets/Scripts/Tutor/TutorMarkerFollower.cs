/*
 * Each LateUpdate, and once on enable, places this object at the registered marker's object plus
 * _positionOffset. A missing marker or destroyed object leaves it where it is.
 */
using Assets.Scripts.TweenWrap;
using UnityEngine;

namespace Assets.Scripts.Tutor
{
    // reposition our gameobject to position of another marked gameobject
	public class TutorMarkerFollower : MonoBehaviour
	{
		[SerializeField] private string _markedObject;
		[SerializeField] private Vector3 _positionOffset;

		private void LateUpdate()
		{
			Marker m = MarkerRegistry.GetMarker(_markedObject);
			if(m != null && m.GameObject != null)
			{
				gameObject.transform.position = m.GameObject.transform.position + _positionOffset;
			}
		}

		private void OnEnable()
		{
			LateUpdate();
		}
	}
}
