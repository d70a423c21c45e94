/*
 * Serializable pair of position and scale, defaulting to origin and unit scale.
 */
using System;
using UnityEngine;

namespace LorbeRen
{
	//--------------------------------------------------------------------------
	[Serializable]
	public class TransformData
	{
		public Vector3 position = Vector3.zero;
		public Vector3 scale = Vector3.one;
	}
}
