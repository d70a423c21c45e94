/*
 * Holds the inspector-filled list of building prefab pairs and returns the entry for a given
 * island.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.WinLose {
    [Serializable]
    internal class BuildingPrefabDataStorage {
        [SerializeField]
        [Header("Sprite params")]
        private MainBuildingPrefabData[] _buildingSpritesData;

        public MainBuildingPrefabData GetBuildingPrefabDataByIslandId(IslandIdEnum islandId) {
            foreach (var buildingSpritesData in _buildingSpritesData) {
                if (buildingSpritesData.IslandId == islandId)
                    return buildingSpritesData;
            }

            // No entry matched, or the array was empty; callers get null and must handle it.
            Debug.LogError($"PopupWinLose. Can not find building's sprite data by island id: {islandId}");
            return null;
        }
    }
}
