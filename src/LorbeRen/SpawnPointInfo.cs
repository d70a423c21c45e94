using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Holds the same point in two frames: world coordinates, and coordinates relative to the
    /// object.
    /// </summary>
    [System.Serializable]
    public class SpawnPointInfo
    {
        /// <summary>
        /// Point position in the world coordinates.
        /// </summary>
        public Vector3 worldPosition;
        /// <summary>
        /// Point position relative to the object.
        /// </summary>
        public Vector3 logicalPosition;
    }
}
