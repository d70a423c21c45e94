/*
 * Holds the scene references for the two restricted zone maps, one for the enemy and one for the
 * player, and for the upper and lower island pivot objects. Each is exposed through a read-only
 * property, so other code can reach them without reassigning them.
 */
using Assets.Scripts.Zone;
using UnityEngine;

namespace Assets.Scripts.UI.Screens.Battle
{
    public class IslandsController : MonoBehaviour
    {
        [Header("Map")]
        [SerializeField] private ZoneMap _enemyRestrictedZone;
        [SerializeField] private ZoneMap _playerRestrictedZone;

        [Header("Islands")]
        [SerializeField] private GameObject _upperIslandPivot;
        [SerializeField] private GameObject _lowerIslandPivot;

        public ZoneMap EnemyRestrictedZone
        {
            get { return _enemyRestrictedZone; }
        }

        public ZoneMap PlayerRestrictedZone
        {
            get { return _playerRestrictedZone; }
        }

        public GameObject UpperIslandPivot
        {
            get { return _upperIslandPivot; }
        }

        public GameObject LowerIslandPivot
        {
            get { return _lowerIslandPivot; }
        }
    }
}
