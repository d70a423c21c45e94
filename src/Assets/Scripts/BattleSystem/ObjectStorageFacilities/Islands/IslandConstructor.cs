/*
 * Loads the battle island prefab for an island id and attaches an instance under a pivot at its
 * local origin. The "down" variant is used for the player's own island and the "up" variant
 * otherwise.
 */
using Assets.Scripts.Islands;
using UnityEngine;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Islands {
	public class IslandConstructor : IIslandConstructor {

		public IslandConstructor() {

		}

		public void CreateIsland(IslandIdEnum islandId, GameObject pivot, bool isMine) {
			string islandPostfix = isMine ? "/island_down" : "/island_up";

			// Ids with no graphic data fall back to the Arctic_01 entry.
			var islandData = IslandGraphicDataStorage.GetDataByIslandId(islandId);
			if (islandData == null) {
				islandData = IslandGraphicDataStorage.GetDataByIslandId(IslandIdEnum.Arctic_01);
			}
			string resourcesPath = $"{islandData.Battle_IslandPrefabFolder}{islandPostfix}";
			var prefab = Resources.Load(resourcesPath);
			if (prefab == null) {
				Debug.LogError($"Island prefab not found: {resourcesPath}");
			}
			var instance = Object.Instantiate(prefab) as GameObject;
			if (instance == null) {
				Debug.LogError($"Cannot make Island instance: {resourcesPath}");
			}
			instance.transform.SetParent(pivot.transform);
			instance.transform.localPosition = Vector3.zero;
		}
	}
}
