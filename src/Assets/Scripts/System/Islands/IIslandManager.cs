/*
 * Declares an island registry that keeps a current island and reports changes through the Changed
 * event. Islands can be added and removed, and the current island can be chosen by its data, its
 * index or its id. Lookups return island data or names by id, the full list, a list filtered by
 * minimum league, and the minimum league of a given island.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Islands;

namespace Assets.Scripts.System.Islands
{
    public interface IIslandManager
    {
        event EventHandler<IslandmanagerEventArgs> Changed;

        IIslandData CurrentIsland { get; }

        //Set Island
        void SetCurrentIsland(IIslandData islandData);
        void SetCurrentIslandByIndex(byte index);
        void SetCurrentIslandByIslandId(IslandIdEnum islandId);

        //Add Island
        void AddIsland (IIslandData islandData);

        //Remove Island
        void RemoveIsland(IIslandData islandData);
        void RemoveIsland(byte index);

        //Get Island
        string GetIslandNameById(IslandIdEnum id);
        IIslandData GetIslandDataById(IslandIdEnum id);
        string GetCurrentIslandName();

        List<IIslandData> GetIslandsByMinimumLeague(byte league);
        List<IIslandData> GetIslands();

        byte GetMinimumLeagueOfIsland(IslandIdEnum islandId);

        //Clear
        void Clear();
    }
}
