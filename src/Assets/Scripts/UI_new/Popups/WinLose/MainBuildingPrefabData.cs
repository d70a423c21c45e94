/*
 * Inspector-serialized entry that ties one island id to the building prefab shown on a win and the
 * one shown on a loss.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.WinLose {
    [Serializable]
    internal class MainBuildingPrefabData {
        [SerializeField]
        [Header("Main")]
        private IslandIdEnum _islandId;

        [SerializeField]
        [Header("Prefabs")]
        private GameObject _buildingWinPrefab;

        [SerializeField]
        private GameObject _buildingLosePrefab;

        public IslandIdEnum IslandId => _islandId;

        public GameObject BuildingWinPrefab => _buildingWinPrefab;

        public GameObject BuildingLosePrefab => _buildingLosePrefab;
    }
}
