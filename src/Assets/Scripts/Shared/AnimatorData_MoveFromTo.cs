/*
 * Parameters for a MoveFromTo action: two world positions, an int fly time and a flag.
 */
using UnityEngine;

namespace Assets.Scripts.Shared
{
    public struct AnimatorData_MoveFromTo
    {
        public AnimatorActions Action;
        public Vector3 FlyStartPosition;
        public Vector3 FlyEndPosition;
        public int FlyTime;
        public bool TreatSpeedAsTime;
    }
}
