/*
 * Holds the battle map and computes movement targets for characters on an 18 by 32 grid made of
 * two islands split at Y 16. The islands are joined by bridge rows 15 and 16, which walkers cross
 * only along lane columns 3, 4, 13 and 14. FindWaypoint returns a single next point for near-range
 * steering, while FindPath and FindPathToMainBuilding build waypoint lists through the lane
 * bridges and cache them in a dictionary keyed by start cell, target cell and the soaring flag.
 * Soaring characters ignore the bridges and head straight for the target. Clicks on cells are
 * passed on through CellClicked.
 */
using System;
using System.Collections.Generic;
using Mathfp;
using UnityEngine;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.PathFinder;
using Assets.Scripts.Shared;

namespace Assets.Scripts.BattleSystem.Map
{
    public class BattleMapHandler
    {
        private enum Island
        {
            First, Second
        }
        private enum Lane
        {
            First, Second
        }

        /// <summary>
        /// Cached lists are handed to callers as they are, so modifying a returned path changes it
        /// for every later request with the same key.
        /// </summary>
        private Dictionary<ulong, List<Waypoint>> _pathCache = new Dictionary<ulong, List<Waypoint>>();
        private readonly byte[] _cph_value = new byte[8];

        /// <summary>
        /// A Y below 16 counts as the first island; 16 and above counts as the second.
        /// </summary>
        private static readonly FixedPoint ISLAND_HEIGHT = 16;
        private static readonly FixedPoint ISLAND_HALF_WIDTH = 9;
        /// <summary>
        /// Maps each column to its bridge lane column: columns 0 to 3 use lane 3, 4 to 8 use lane
        /// 4, 9 to 13 use lane 13 and 14 to 17 use lane 14. It is indexed by a floored X, so X must
        /// be within 0 to 17.
        /// </summary>
        private static readonly int[] LaneX = { 3,3,3,3,
                                                4,4,4,4,4,
                                                13,13,13,13,13,
                                                14,14,14,14 };

        /// <summary>
        /// Marks only the lane columns themselves (3, 4, 13 and 14) with 1, so OnLine is true only
        /// when a character already stands in a lane column.
        /// </summary>
        private static readonly byte[] onLineFromX = { 0, 0, 0, 1,
                                                       1, 0, 0, 0,
                                                       0, 0, 0, 0,
                                                       0, 1, 1, 0,
                                                       0, 0               };


        private static class PathFinderStrategy
        {
            public const byte Wooden = 0;
            public const byte Advanced = 1;
        }

        public BattleMapHandler()
        {
        }

        public BattleMap Map { get; private set; }

        public short Width { get { return 18; } }
        public short Height { get { return 32; } }

        public BattleMap Cells
        {
            get { return Map; }
        }

        public event EventHandler<MapCellClicketEventArgs> CellClicked;

        public void OnCellClicked(MapCellClicketEventArgs args)
        {
            var eh = CellClicked;
            if (eh != null)
            {
                eh(this, args);
            }
        }        

        public void Tick()
        {
        }

        public void Init(short width, short height, MapCellType[,] data, bool isInverted)
        {
            Map = new BattleMap(width, height, data, this);
        }

        #region PathFinding

        public void Clean()
        {
        }

        /// <summary>
        /// Anything outside the 18 by 32 grid counts as an obstacle, as does every cell whose type
        /// is not Ground.
        /// </summary>
        public bool IsObstacle(int x, int y)
        {
            return x < 0 || x >= Width || y < 0 || y >= Height || Map.GetCell(x, y).CellType != MapCellType.Ground;
        }

        private bool OnLine(int x)
        { return onLineFromX[x] == 1; }

        private bool OnBridge(int y)
        { return y == 15 || y == 16; }

        /// <summary>
        /// Returns the centre of the bridge end cell in the lane of column x: row 14 when y is on
        /// the first island, row 17 otherwise. For a character wider than half a cell the point
        /// moves sideways by radius minus 0.5, to the left in even lanes (4, 14) and to the right
        /// in odd ones (3, 13). Example: x 2, y 10 and radius 1 give lane 3 and the point (4.0,
        /// 14.5).
        /// </summary>
        private FixedPointVector2 NearestBridgeEdgeFromCell(short x, short y, FixedPoint parentRadius)
        {
            FixedPointVector2 path;
            path.X = LaneX[x] + FixedPoint.Float05;
            path.Y = (FixedPoint)(y < 16 ? 14 : 17) + FixedPoint.Float05;
            //прибавляем/вычитаем половину радиуса чтобы получить внешнюю точку моба (от где идёт движение)
            if (parentRadius > FixedPoint.Float05)
            {
                if (LaneX[x] % 2 == 0)
                    path.X -= (parentRadius - FixedPoint.Float05);
                else
                    path.X += (parentRadius - FixedPoint.Float05);
            }
            return path;
        }

        /// <summary>
        /// Moves only along Y, by the amount the vertical distance exceeds the horizontal one, so
        /// the remaining dx and dy are equal and the rest of the way is a pure diagonal; when the
        /// horizontal distance is larger it returns the target itself. Example: from (2,2) to
        /// (5,10), dx 3 and dy 8 give (2,7).
        /// </summary>
        private FixedPointVector2 VerticalMovementFirst(FixedPointVector2 obj, FixedPointVector2 target)
        {
            var xDif = FixedPoint.Abs(obj.X - target.X);
            var yDif = FixedPoint.Abs(obj.Y - target.Y);

            if (yDif < xDif)
                return target;
            if (obj.Y < target.Y)
                return new FixedPointVector2(obj.X, obj.Y + (yDif - xDif));
            return new FixedPointVector2(obj.X, obj.Y - (yDif - xDif));
        }

        /// <summary>
        /// Mirror of VerticalMovementFirst: it reaches the target column while moving dx along Y, a
        /// 45 degree step, and leaves a straight vertical remainder. Example: from (2,2) to (5,10)
        /// it returns (5,5).
        /// </summary>
        private FixedPointVector2 DiagonalMovementFirst(FixedPointVector2 obj, FixedPointVector2 target)
        {
            var xDif = FixedPoint.Abs(obj.X - target.X);
            var yDif = FixedPoint.Abs(obj.Y - target.Y);

            if (yDif < xDif)
                return target;
            if (obj.Y < target.Y)
                return new FixedPointVector2(target.X, obj.Y+xDif);
            return new FixedPointVector2(target.X, obj.Y - xDif);
        }

        //The Wooden logic of path finding for local fast usages. Use for near targets, special
        //cases(like distance 1) and special behavior like seeker find
        public FixedPointVector2 FindWaypoint(LogicCharacter obj, LogicCharacter target)
        {
            var objIsland = obj.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;
            var targetIsland = target.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;
            short objX = (short)obj.GetPosition().X.Floor();
            short objY = (short)obj.GetPosition().Y.Floor();
            short targetY = (short)target.GetPosition().Y.Floor();

            // A non-soaring character on the other island: inside a lane column it heads for the
            // bridge end on the target's side, because targetY is passed; elsewhere it goes
            // diagonally to the near bridge end of its own lane, because objY is passed.
            if (objIsland != targetIsland && !obj.IsSoaring())
            {
                if (OnLine(objX))
                {
                    return  NearestBridgeEdgeFromCell(objX, targetY, obj.GetRadius());
                }
                return DiagonalMovementFirst(obj.GetPosition(), NearestBridgeEdgeFromCell(objX, objY, obj.GetRadius()));
                
            }
            // On the same island, or when soaring, a main building more than 5 units away is
            // approached vertical first and anything else directly. A walker standing in bridge
            // rows 15 or 16 is sent to the bridge end on the target's side instead.
            if (obj.IsSoaring() || !OnBridge(objY))
            {
                if (target.IsMainBuilding() && FixedPointVector2.Distance(obj.GetPosition(),target.GetPosition()) > 5 )
                    return VerticalMovementFirst(obj.GetPosition(), target.GetPosition());
                return target.GetPosition();
            }
            return NearestBridgeEdgeFromCell(objX, targetY, obj.GetRadius());
        }

        public List<Waypoint> FindPath(LogicCharacter obj)
        {
            var target = obj.GetTarget();
            short objX = (short)obj.GetPosition().X.Floor();
            short objY = (short)obj.GetPosition().Y.Floor();
            short targetX = (short)target.GetPosition().X.Floor();
            short targetY = (short)target.GetPosition().Y.Floor();
            // The trailing flag is 0 here, and the key does not include the target's identity, so
            // any two requests between the same cells with the same soaring state share one path.
            var hash = CalculatePathHash(objX, objY, targetX, targetY, obj.IsSoaring(), 0);
            var res = GetPathFromCache(hash);

            if (res == null)
            {
                // When start and target share a cell, res stays null, a null entry is cached under
                // the key, and the method returns null.
                if (objX != targetX || objY != targetY)
                {
                    var objIsland = obj.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;
                    var targetIsland = target.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;

                    if (obj.IsSoaring())
                    {
                        res = new List<Waypoint>(1);
                        res.Add(new Waypoint(targetX, targetY));
                    }
                    else if (objIsland == targetIsland)
                    {
                        res = new List<Waypoint>(2);
                        // A character standing on a bridge row first steps off to the edge row of
                        // its own island in the same column.
                        if (objY == 15 || objY == 16)
                        {
                            res.Add(new Waypoint(objX, objIsland == Island.First ? 14 : 17));
                        }
                        res.Add(new Waypoint(targetX, targetY));
                    }
                    else
                    {
                        res = new List<Waypoint>(4);
                        var lane = LaneX[objX];
                        if (objY == 15 || objY == 16)
                        {
                            // Outside a lane column on the bridge, the character first steps off
                            // to its own edge row and slides over to the lane column before
                            // crossing; inside a lane column it crosses directly.
                            if (objX != 3 && objX != 4 && objX != 13 && objX != 14)
                            {
                                res.Add(new Waypoint(objX, objIsland == Island.First ? 14 : 17));
                                res.Add(new Waypoint(lane, objIsland == Island.First ? 14 : 17));
                            }
                            res.Add(new Waypoint(lane, objIsland == Island.First ? 17 : 14));
                        }
                        else
                        {
                            // Example: second island, column 15, row 20 gives lane 14 and the
                            // waypoints (14,17), (14,14), then the target.
                            if (objX != lane || (objY != 14 && objY != 17))//not on bridge corner - need to go on bridge
                            {
                                res.Add(new Waypoint(lane, objIsland == Island.First ? 14 : 17));
                            }
                            res.Add(new Waypoint(lane, objIsland == Island.First ? 17 : 14));
                        }
                        res.Add(new Waypoint(targetX, targetY));
                    }
                }

                CachePath(hash, res);
            }

            return res;
        }

        public List<Waypoint> FindPathToMainBuilding(LogicCharacter obj)
        {
            LogicGameObject target = obj.GetTarget();
            short objX = (short)obj.GetPosition().X.Floor();
            short objY = (short)obj.GetPosition().Y.Floor();
            var objIsland = obj.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;
            var targetIsland = target.GetPosition().Y < ISLAND_HEIGHT ? Island.First : Island.Second;
            // who on the island - will be attack 'other' tower
            short targetX = (short)(objX >= ISLAND_HALF_WIDTH.ToShort() ? 9 : 8);
            short targetY = (short)(targetIsland == Island.First ? 3 : 28);
            var hash = CalculatePathHash(objX, objY, targetX, targetY, obj.IsSoaring(), 0);
            var res = GetPathFromCache(hash);

            if (res == null)
            {
                var lane = LaneX[objX];
                var y = 0;
                if (obj.IsSoaring() || objIsland == targetIsland)
                {
                    res = new List<Waypoint>(1);
                    res.Add(new Waypoint(targetX, targetY));
                    
                }
                else
                {
                    res = new List<Waypoint>(4);

                    lane = LaneX[objX];
                    if (objY == 15 || objY == 16) // it`s on bridge
                    {
                        if (objX != lane)
                        {
                            res.Add(new Waypoint(objX, objIsland == Island.First ? 14 : 17));
                            res.Add(new Waypoint(lane, objIsland == Island.First ? 14 : 17));
                        }
                        res.Add(new Waypoint(lane, objIsland == Island.First ? 17 : 14));
                    }
                    else
                    {
                        if (objX != lane)
                        {
                            // Steps diagonally toward the lane: the row moves by the column
                            // distance toward the bridge but never past the near edge row.
                            // Example: first island, column 6, row 5: lane 4 and distance 2 give
                            // (4,7), then (4,14), (4,17), (4,24) and the target (8,28).
                            var path = Math.Max(lane, objX) - Math.Min(lane, objX);
                            if (objIsland == Island.First)
                                y = Math.Min(14, objY + path);
                            else
                                y = Math.Max(17, objY - path);

                            res.Add(new Waypoint(lane, y));
                        }
                        

                        res.Add(new Waypoint(lane, objIsland == Island.First ? 14 : 17)); // to the bridge
                        res.Add(new Waypoint(lane, objIsland == Island.First ? 17 : 14)); //cross bridge
                    }
                    // Row 7 or 24 is a fixed point on the target island, in the lane column,
                    // before the final turn toward the main building.
                    y = targetIsland == Island.First ? 7 : 24;
                    res.Add(new Waypoint(lane, y)); 
                    res.Add(new Waypoint(targetX, targetY));
                }

                CachePath(hash, res);
            }
            return res;
        }

        private void CachePath(ulong hash, List<Waypoint> path)
        {
            if (!_pathCache.ContainsKey(hash))
            {
                _pathCache.Add(hash, path);
            }
        }

        private List<Waypoint> GetPathFromCache(ulong hash)
        {
            var res = (List<Waypoint>) null;
            if (_pathCache.ContainsKey(hash))
            {
                res = _pathCache[hash];
            }
            return res;
        }

        /// <summary>
        /// Packs the two cells, the soaring flag and the flag byte into one byte each and leaves
        /// the top two bytes zero; the coordinates fit because the grid is 18 by 32. The shared
        /// _cph_value buffer is overwritten on every call, so calls must not overlap.
        /// </summary>
        private ulong CalculatePathHash(short startX, short startY, short endX, short endY, bool isSoaring, byte flag)
        {
            _cph_value[0] = (byte) startX;
            _cph_value[1] = (byte) startY;
            _cph_value[2] = (byte) endX;
            _cph_value[3] = (byte) endY;
            _cph_value[4] = Convert.ToByte(isSoaring);
            _cph_value[5] = flag;
            _cph_value[6] = 0;
            _cph_value[7] = 0;
            return BitConverter.ToUInt64(_cph_value, 0);
        }

        #endregion
    }
}
