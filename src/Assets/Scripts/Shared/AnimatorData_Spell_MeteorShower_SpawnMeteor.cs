/*
 * Meteor spawn parameters: a spawn offset, a target position and an int fly time, tagged by
 * Action.
 */
using UnityEngine;

namespace Assets.Scripts.Shared
{
    public struct AnimatorData_Spell_MeteorShower_SpawnMeteor
    {
        public AnimatorActions Action;
        public Vector3 SpawnPointOffset;
        public Vector3 TargetPosition;
        public int FlyTime;
    }
}
