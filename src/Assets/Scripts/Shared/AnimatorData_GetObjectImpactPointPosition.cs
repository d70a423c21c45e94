/*
 * Action tag, live and animator ids, and a Vector3 position.
 */
using UnityEngine;

namespace Assets.Scripts.Shared
{
	public struct AnimatorData_GetObjectImpactPointPosition
	{
		public AnimatorActions Action;
		public uint LiveID;
		public uint AnimatorID;
		public Vector3 Position;
	}
}
