/*
 * Builds a width-by-height grid of MapCell objects from a matching grid of cell types, then links
 * each cell to the adjacent cells a high-flying mover could enter. Diagonal links are added only
 * where both side steps are open. Lookups by integer or fixed-point coordinates return null
 * outside the grid, while GetNearestCell clamps instead. Walkability tests a cell's movement-type
 * flags, and the same bounds check guards the indexed reads. Neighbour links are computed once in
 * the constructor, after every cell exists, because each link refers to another cell.
 */
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.BattleSystem.Map
{
    public class BattleMap
    {
        public enum NeighboorType {
            Top,
            Left,
            Right,
            Bottom,
        }

        public int Width;
        public int Height;

        private MapCell[,] _cells;

        public BattleMap(int width, int height, MapCellType[,] data, BattleMapHandler handler)
        {
            Width = width;
            Height = height;

            // Indexed [x, y]; data must be at least width by height or the copy loop throws.
            _cells = new MapCell[width, height];

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    _cells[i, j] = new MapCell(i, j, data[i, j], handler);
                }
            }

            ComputeNeighboors();
        }

        public MapCell GetCell(int x, int y)
        {
            return IsBound(x, y) ? _cells[x, y] : null;
        }

        public MapCell GetCell(FixedPointVector2 pos)
        {
            // ToInt floors, so a position of (2.7, -0.3) maps to (2, -1), which is out of bounds
            // and yields null.
            int x = pos.X.ToInt();
            int y = pos.Y.ToInt();

            return IsBound(x, y) ? _cells[x, y] : null;
        }

        public MapCell GetCellNeighboor(MapCell cell, NeighboorType type)
        {
            int x = cell.X;
            int y = cell.Y;

            // Top raises y and Bottom lowers it; a value outside the four cases leaves x and y
            // unchanged and returns the cell itself.
            switch (type)
            {
                case NeighboorType.Top:
                    y++;
                    break;
                case NeighboorType.Left:
                    x--;
                    break;
                case NeighboorType.Right:
                    x++;
                    break;
                case NeighboorType.Bottom:
                    y--;
                    break;
            }

            return IsBound(x, y) ? _cells[x, y] : null;
        }

        public MapCell GetNearestCell(int x, int y)
        {
            // Each axis is clamped into range on its own, so (-3, 50) on a 10 by 8 map returns
            // cell (0, 7).
            if (x < 0)
            {
                x = 0;
            }
            else if (x > Width - 1)
            {
                x = Width - 1;
            }

            if (y < 0)
            {
                y = 0;
            }
            else if (y > Height - 1)
            {
                y = Height - 1;
            }

            return _cells[x, y];
        }

        public bool IsWalkable(int x, int y, BaseGameObjectMovementType type)
        {
            // Every flag in type must be set on the cell, so passing None matches any in-bound
            // cell.
            return IsBound(x, y) && (_cells[x, y].WalkType & type) == type;
        }

        public bool IsBound(int x, int y)
        {
            return x >= 0 && x < Width && y >= 0 && y < Height;
        }

        private void ComputeNeighboors()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    MapCell cell = _cells[x, y];

                    // These flags record which orthogonal neighbours were added; the diagonal
                    // checks below depend on them.
                    bool bt = false;
                    bool bl = false;
                    bool br = false;
                    bool bb = false;
                    bool btl = false;
                    bool btr = false;
                    bool bbr = false;
                    bool bbl = false;

                    // HighFlying is the test because Ground and Water cells both include it, so
                    // links join any two cells whose type is not None; the current cell's own type
                    // is not checked.
                    if (IsWalkable(x, y - 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x, y - 1]);
                        bt = true;
                    }

                    if (IsWalkable(x + 1, y, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x + 1, y]);
                        br = true;
                    }

                    if (IsWalkable(x, y + 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x, y + 1]);
                        bb = true;
                    }

                    if (IsWalkable(x - 1, y, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x - 1, y]);
                        bl = true;
                    }

                    // A diagonal needs both orthogonal cells beside it to be open, so a path never
                    // cuts a blocked corner: with (x, y-1) blocked, (x-1, y-1) and (x+1, y-1) are
                    // skipped even if they are walkable.
                    btl = bl && bt;
                    btr = bt && br;
                    bbr = br && bb;
                    bbl = bb && bl;

                    if (btl && IsWalkable(x - 1, y - 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x - 1, y - 1]);
                    }

                    if (btr && IsWalkable(x + 1, y - 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x + 1, y - 1]);
                    }

                    if (bbr && IsWalkable(x + 1, y + 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x + 1, y + 1]);
                    }

                    if (bbl && IsWalkable(x - 1, y + 1, BaseGameObjectMovementType.HighFlying))
                    {
                        cell.Neighboors.Add(_cells[x - 1, y + 1]);
                    }
                }
            }
        }
    }
}
