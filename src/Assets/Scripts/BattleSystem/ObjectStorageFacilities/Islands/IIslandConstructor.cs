/*
 * Contract for building an island by id at a pivot GameObject, flagged as the user's own or not.
 */
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Islands
{
	public interface IIslandConstructor
	{
		void CreateIsland(IslandIdEnum islandId, GameObject pivot, bool isMine);
	}
}
