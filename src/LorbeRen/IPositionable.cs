/*
 * Declares a logical position, altitude and radius, a liveID, the Unity transform, and a sorting
 * order that can be set.
 */
using UnityEngine;

namespace LorbeRen
{
	public interface IPositionable
	{
        Vector3 logicalPosition { get; set; }
        float logicalAltitude { get; }
        float logicalRadius { get; }

        uint liveID { get; }
        Transform transform { get; }
        int sortingOrder { get; set; }
    }
}
