/*
 * Carries a map cell click to CellClicked handlers: the card id, the preview objects and the
 * target cell, all set once by the constructor.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic.Shared;

namespace Assets.Scripts.BattleSystem.Map
{
    public class MapCellClicketEventArgs:EventArgs
    {
        public uint CardId;
        public List<GameObjectBase> PreviewObjects;
        public MapCell MapCell;
        public MapCellClicketEventArgs(uint cardId, List<GameObjectBase> previewObjects, MapCell mapCell)
        {
            CardId = cardId;
            PreviewObjects = previewObjects;
            MapCell = mapCell;
        }
    }
}
