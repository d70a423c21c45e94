using Assets.Scripts.Logic.PathFinder;
using Assets.Scripts.Shared;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.BattleSystem.Map
{
    public interface IBattleMapHandler
    {
        /// <summary>
        /// Map and Cells have the same type, BattleMap.
        /// </summary>
        BattleMap Map { get; }

        /// <summary>
        /// Width of the map.
        /// </summary>
        short Width { get; } 

        /// <summary>
        /// Height of the map.
        /// </summary>
        short Height { get; }

        BattleMap Cells { get; }

        void Tick();
        /// <summary>
        /// Initializes the map with specified new width and height.
        /// </summary>
        void Init(short width, short height, MapCellType[,] data, bool isInverted);
        void OnCellClicked(MapCellClicketEventArgs args);
        void Clean();

        /// <summary>
        /// Finds a path between start and end.
        /// </summary>
        /// <param name="startX">Positive X position of the starting cell.</param>
        /// <param name="startY">Positive Y position of the starting cell.</param>
        /// <param name="endX">Positive X position of the last cell.</param>
        /// <param name="endY">Positive Y position of the last cell.</param>
        List<Waypoint> FindPath(short startX, short startY, short endX, short endY, BaseGameObjectMovementType type);
        /// <summary>
        /// Width and Height are short, so map sizes cap at 32767 cells even though this method
        /// takes int.
        /// </summary>
        bool IsObstacle(int x, int y);
        /// <summary>
        /// The event carries the same args type that OnCellClicked receives.
        /// </summary>
        event EventHandler<MapCellClicketEventArgs> CellClicked;
    }
}
