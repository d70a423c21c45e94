/*
 * Holds one grid cell's coordinates, its terrain type and the movement flags derived from that
 * type. Its neighbour list starts empty and is filled by BattleMap once all cells are built.
 * Clicks are forwarded to the shared handler.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;

namespace Assets.Scripts.BattleSystem.Map
{
    public class MapCell
    {
        public int X;
        public int Y;

        private readonly BattleMapHandler _handler;

        public MapCellType CellType;
        public BaseGameObjectMovementType WalkType;
        public List<MapCell> Neighboors;

        public MapCell(int x, int y, MapCellType type, BattleMapHandler handler)
        {
            X = x;
            Y = y;
            CellType = type;
            _handler = handler;

            // Ground admits all three movement kinds and Water only the flying ones. Any other
            // type gets None, so it fails every IsWalkable check that asks for a flag.
            switch (type)
            {
                case MapCellType.Ground:
                    WalkType = BaseGameObjectMovementType.Ground | BaseGameObjectMovementType.LowFlying | BaseGameObjectMovementType.HighFlying;
                    break;
                case MapCellType.Water:
                    WalkType = BaseGameObjectMovementType.LowFlying | BaseGameObjectMovementType.HighFlying;
                    break;
                default:
                    WalkType = BaseGameObjectMovementType.None;
                    break;
            }

            Neighboors = new List<MapCell>();
        }

        public void Click(uint cardId, List<GameObjectBase> previewObjects)
        {
            // Packs the card id, the preview objects and this cell into the event arguments for
            // the handler.
            _handler.OnCellClicked(new MapCellClicketEventArgs(cardId, previewObjects, this));
        }

        public override string ToString()
        {
            return "[MapCell] X: " + X + ", Y: " + Y + " | Type: " + CellType;
        }
    }
}
