/*
 * Resolves overlaps between battle units and answers spatial queries over the battlefield. It uses
 * a coarse grid of two-unit cells for object-to-object work and a per-unit building occupancy map.
 * Registration and MoveGameObject keep each object listed in the cells it occupies. Tick then
 * pushes overlapping circles apart and pushes troops out of blocked or water tiles. The query
 * methods (nearest enemy, range, triangle, line segment, obstacle ahead) scan only the cells that
 * cover their search area and then apply exact circle tests.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.BattleSystem.Map;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic
{
    /// <summary>
    /// Owns the cell grid, the building occupancy map and scratch state for one battle; all
    /// positions are in map units, where one grid cell spans two units on each axis.
    /// </summary>
    public class CollisionHandler
    {
        /// <summary>
        /// Half of a one-unit map tile, so mapCell.X + HalfRect is the tile's centre on that axis.
        /// </summary>
        private static readonly FixedPoint HalfRect = FixedPoint.Float05;

        // Width and height of the cell map
        private int _width;
        private int _height;
        /// <summary>
        /// Coarse grid indexed [cellX, cellY]; position p falls in cell floor(p) / 2 after clamping
        /// to the map.
        /// </summary>
        private Cell[,] _cells;
        /// <summary>
        /// One flag per map unit, set where a registered building's deploy footprint lies; read by
        /// IsCanPass.
        /// </summary>
        private bool[,] _buildings;
        /// <summary>
        /// Offset tables keyed by size: key 2 lists the four cells of the square from -1 to 0, key
        /// 3 the eight cells around the origin, key 4 the twelve border cells of the square from -2
        /// to 1.
        /// </summary>
        private Dictionary<int, int[,]> _buildingMask;
        /// <summary>
        /// Every non-spell object registered and not yet removed; the shown code only adds, removes
        /// and clears it.
        /// </summary>
        private List<GameObjectBase> _objects;
        private BattleManager _battleManager;

        #region Cache

        /// <summary>
        /// Scratch values for Collide, held in fields so each call reuses them instead of declaring
        /// locals; they carry no meaning between calls.
        /// </summary>
        private FixedPointVector2 _cl_coord0;
        private FixedPointVector2 _cl_coord1;
        private FixedPoint _cl_radius0;
        private FixedPoint _cl_radius1;
        private FixedPoint _cl_dist;
        private FixedPoint _cl_weight0;
        private FixedPoint _cl_weight1;
        private FixedPoint _cl_d;
        private FixedPointVector2 _cl_n;
        private FixedPoint _cl_p0;
        private FixedPoint _cl_p1;

        /// <summary>
        /// Result buffer returned by GetObjectsInLineSegment; it is cleared and refilled on every
        /// call, so a caller must finish with the set before the next query.
        /// </summary>
        private readonly HashSet<LogicCharacter> _gols_objects = new HashSet<LogicCharacter>();

        #endregion

        /// <summary>
        /// The grid is built from the map size halved. For example, a 40 by 30 map gives 20 by 15
        /// cells, while the building map stays 40 by 30 at unit resolution.
        /// </summary>
        public CollisionHandler(BattleManager battleManager)
        {
            _battleManager = battleManager;
            _objects = new List<GameObjectBase>();

            // We divide map size by two because of cell size is equal 2
            _width = battleManager.BattleMapHandler.Width / 2;
            _height = battleManager.BattleMapHandler.Height / 2;
            _cells = new Cell[_width, _height];

            for (var i = 0; i < _width; i++)
            {
                for (var j = 0; j < _height; j++)
                {
                    _cells[i, j] = new Cell(i, j);
                }
            }

            // The occupancy map keeps full map resolution because building footprints are marked
            // per unit, not per cell.
            _buildings = new bool[battleManager.BattleMapHandler.Width, battleManager.BattleMapHandler.Height];
            ClearBuildingsMap();

            PopulateBuildingMask();
        }

        /// <summary>
        /// Reset replaces this array, so a reference taken earlier keeps pointing at the old,
        /// discarded grid.
        /// </summary>
        public Cell[,] Cells
        {
            get { return _cells; }
        }

        /// <summary>
        /// Pairs every snapshot entry of cell1 with every snapshot entry of cell2. When both are
        /// the same cell, each object also meets itself (rejected in Collide by Number), and each
        /// pair is visited in both orders.
        /// </summary>
        private void CollideObjectsEachToEach(Cell cell1, Cell cell2)
        {
            for (var a0 = 0; a0 < cell1.GOBCount; a0++)
            {
                for (var a1 = 0; a1 < cell2.GOBCount; a1++)
                {
                    Collide(cell1.GOBSnapshot[a0], cell2.GOBSnapshot[a1]);
                }
            }
        }

        /// <summary>
        /// Runs one collision pass over the whole grid, pairing objects cell by cell and then
        /// resolving troops against map tiles.
        /// </summary>
        public void Tick()
        {
            // Snapshots are taken for every cell before any pair is collided, so objects that Move
            // and change cell during this tick are still paired by the lists they had at the
            // start. The pairing loop stops one short of the last row and column, so the i + 1 and
            // j + 1 neighbour lookups never leave the array; cells in the last row or column are
            // reached only as neighbours in this pass.
            for (int i = 0, width = _width; i < width; i++)
            {
                for (int j = 0, height = _height; j < height; j++)
                {
                    var cell = _cells[i, j];
                    cell.MakeObjectListSnapshot();
                }
            }

            for (int i = 0, width = _width - 1; i < width; i++)
            {
                for (int j = 0, height = _height - 1; j < height; j++)
                {
                    var cell = _cells[i, j];

                    // A cell with no objects cannot contribute any pair, so it is skipped together
                    // with its neighbour checks.
                    if (cell.GOBCount == 0)
                        continue;

                    // Collide with each other

                    CollideObjectsEachToEach(cell, cell);
                    
                    // Only the forward half of the eight neighbours is visited (lower-right,
                    // right, upper-right, up), so every pair of adjacent cells is examined once
                    // across the whole loop. The j > 0 guard keeps j - 1 inside the array.
                    if (j > 0) CollideObjectsEachToEach(cell, _cells[i + 1, j - 1]);
                    CollideObjectsEachToEach(cell, _cells[i + 1, j]);
                    CollideObjectsEachToEach(cell, _cells[i + 1, j + 1]);
                    CollideObjectsEachToEach(cell, _cells[i, j + 1]);

                    // Collide object with map

                    for (var i1 = 0; i1 < cell.GOBCount; i1++)
                    {
                        // Only troops are resolved against the tile map; buildings are also listed
                        // in cells but never pushed by terrain.
                        if (cell.GOBSnapshot[i1].LogicalObject.AsCharacter().IsTroop())
                        {
                            CollideWithMap(cell.GOBSnapshot[i1].GetLogicCharacter());
                        }
                    }
                }
            }
        }

        // Add new objects

        public void RegisterGameObjectInLists(GameObjectBase obj, bool removeFromLists = false)
        {
            // Spells never take part in collisions, so they are neither listed nor placed in
            // cells. The same method both adds and removes, chosen by removeFromLists, and a
            // removal must find the object at the position used when it was added.
            if (obj.LogicalObject.IsSpell())
                return;

            if (removeFromLists)
            {
                _objects.Remove(obj);
            }
            else
            {
                _objects.Add(obj);
            }

            // The cell is looked up from the current position, so a building has to be removed
            // before its position changes.
            var objCell = GetCellByObjectPos(obj.LogicalObject.GetPosition());

            if (obj.GetLogicCharacter().IsTroop())
            {
                if (removeFromLists)
                {
                    objCell.RemoveGameObject(obj);
                }
                else
                {
                    objCell.AddGameObject(obj);
                }
            }

            // In case of building we need to check all nearest cells for collisions with military units
            else if (obj.GetLogicCharacter().IsBuilding())
            {
                // Mark building in buildings map
                UpdateBuildingsMap(obj, !removeFromLists);

                // A building is listed in every cell within ceil(radius / 2) cells of its own. For
                // example, radius 3 gives 1.5, ceiled to 2, so up to a 5 by 5 block is covered,
                // clamped at the grid edges. This lets neighbour pairing in Tick reach the
                // building from any cell it overlaps.
                var cellsToCheckSize = (obj.GetLogicCharacter().GetRadius()/FixedPoint.Two).Ceil();

                var minX = Math.Max(0, objCell.X - cellsToCheckSize);
                var maxX = Math.Min(_width - 1, objCell.X + cellsToCheckSize);
                var minY = Math.Max(0, objCell.Y - cellsToCheckSize);
                var maxY = Math.Min(_height - 1, objCell.Y + cellsToCheckSize);

                for (var x = minX; x <= maxX; x++)
                {
                    for (var y = minY; y <= maxY; y++)
                    {
                        if (removeFromLists)
                        {
                            _cells[x, y].GameObjects.Remove(obj);
                        }
                        else
                        {
                            _cells[x, y].GameObjects.Add(obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves an object between cell lists after its position has changed, comparing the cells
        /// of its old and new positions. Dead objects are left where they are.
        /// </summary>
        public void MoveGameObject(GameObjectBase obj)
        {
            if (obj.LogicalObject.GetState() == LogicGameObject.State.Death)
                return;

            // Cells are single instances in the grid, so reference equality means the same cell.
            var oldCell = GetCellByObjectPos(obj.LogicalObject.GetOldPosition());
            var newCell = GetCellByObjectPos(obj.LogicalObject.GetPosition());

            // If object stays in the same cell it's ok

            if (oldCell == newCell)
                return;

            // If not we need to update cell lists

            oldCell.RemoveGameObject(obj);
            newCell.AddGameObject(obj);
        }

        /// <summary>
        /// Sets or clears the occupancy flags for the object's deploy-size square. For deploy size
        /// 3, negx = -1 and size = 2, so offsets -1..1 give a 3 by 3 square centred on the floored
        /// position. For size 4, offsets -2..1 put the position at the upper-right of the central
        /// four units.
        /// </summary>
        private void UpdateBuildingsMap(GameObjectBase obj, bool flag)
        {
            var x = obj.LogicalObject.GetPosition().X.Floor();
            var y = obj.LogicalObject.GetPosition().Y.Floor();

            var negx = -(obj.LogicalObject.GetDeploySize() / 2);

            var size = negx + obj.LogicalObject.GetDeploySize();

            for (var i = negx; i < size; i++)
            {
                for (var j = negx; j < size; j++)
                {
                    _buildings[(x + i), (y + j)] = flag;
                }
            }
        }

        /// <summary>
        /// Walks the building map with the map's own Width and Height, which match the array's
        /// dimensions.
        /// </summary>
        private void ClearBuildingsMap()
        {
            for (var i = 0; i < _battleManager.BattleMapHandler.Width; i++)
            {
                for (var j = 0; j < _battleManager.BattleMapHandler.Height; j++)
                {
                    _buildings[i, j] = false;
                }
            }
        }

        /// <summary>
        /// Drops all registrations by building fresh cells and clearing the occupancy map; the
        /// building mask is kept.
        /// </summary>
        public void Reset()
        {
            _objects.Clear();

            _cells = new Cell[_width, _height];
            for (var i = 0; i < _width; i++)
            {
                for (var j = 0; j < _height; j++)
                {
                    _cells[i, j] = new Cell(i, j);
                }
            }

            ClearBuildingsMap();
        }

        /// <summary>
        /// Takes map-unit coordinates, not cell indices; it is false only where a registered
        /// building's footprint has set the flag.
        /// </summary>
        public bool IsCanPass(int x, int y)
        {
            return !_buildings[x, y];
        }

        /// <summary>
        /// Counts everything listed in the cell containing pos, including buildings that merely
        /// overlap it.
        /// </summary>
        public short GetObjectCountOnCell(FixedPointVector2 pos)
        {
            return (short) GetCellByObjectPos(pos).GameObjects.Count;
        }

        #region Collision with Buildings Map

        /// <summary>
        /// Rows are {dx, dy} offsets, so the tables are read as [row, column] with two columns.
        /// </summary>
        private void PopulateBuildingMask()
        {
            _buildingMask = new Dictionary<int, int[,]>
            {
                [2] = new[, ]
                {
                    {-1,  0},
                    { 0,  0},

                    {-1, -1},
                    { 0, -1},
                },

                [3] = new[, ]
                {
                    {-1,  1},
                    { 0,  1},
                    { 1,  1},

                    {-1, 0},
                    { 1, 0},

                    {-1, -1},
                    { 0, -1},
                    { 1, -1},
                },

                [4] = new [, ]
                {
                    {-2,  1},
                    {-1,  1},
                    { 0,  1},
                    { 1,  1},

                    {-2,  0},
                    { 1,  0},

                    {-2, -1},
                    { 1, -1},

                    {-2, -2},
                    {-1, -2},
                    { 0, -2},
                    { 1, -2},
                }
            };
        }

        #endregion

        #region Collision of objects

        /// <summary>
        /// Separates two overlapping circles when they are distinct objects, share a MoveType and
        /// are not both buildings. A building never moves: the other object takes the whole push.
        /// Otherwise the push is split so the heavier object moves less.
        /// </summary>
        private void Collide(GameObjectBase o0, GameObjectBase o1)
        {
            if (o0.LogicalObject.Number == o1.LogicalObject.Number ||
                o0.GetLogicCharacter().MoveType != o1.GetLogicCharacter().MoveType ||
                (o0.GetLogicCharacter().IsBuilding() && o1.GetLogicCharacter().IsBuilding()))
                return;

            _cl_coord0 = o0.LogicalObject.GetPosition();
            _cl_radius0 = o0.GetLogicCharacter().GetRadius();

            _cl_coord1 = o1.LogicalObject.GetPosition();
            _cl_radius1 = o1.GetLogicCharacter().GetRadius();

            // If distance between center points (_cl_dist) less than sum of radii (_cl_radius0 + _cl_radius1)
            if ((_cl_dist = FixedPointVector2.Distance(_cl_coord0, _cl_coord1)) < _cl_radius0 + _cl_radius1)
            {
                // Weights are floored at One, so zero or negative weights cannot make the split
                // divide by zero.
                _cl_weight0 = FixedPoint.Max(o0.GetLogicCharacter().GetWeight(), FixedPoint.One);
                _cl_weight1 = FixedPoint.Max(o1.GetLogicCharacter().GetWeight(), FixedPoint.One);

                if (o0.GetLogicCharacter().GetPlayerType() == o1.GetLogicCharacter().GetPlayerType())
                {
                    // For same-side objects of nearly equal weight, o0's weight is scaled down by
                    // Float02, so o0 takes most of the push instead of the two pushing evenly.
                    if (FixedPoint.Abs(_cl_weight0 - _cl_weight1) < FixedPoint.Float02)
                    {
                        _cl_weight0 *= FixedPoint.Float02;
                    }
                }

                // Intersection depth
                _cl_d = (_cl_radius0 + _cl_radius1) - _cl_dist;

                // The direction points from o0 to o1, so o0 is moved along -n and o1 along +n.
                _cl_n = _cl_coord1 - _cl_coord0;

                _cl_n = _cl_n.Normalized;

                // Coincident centres give no direction, so one is chosen from o0's Y: +1 when o0
                // is in the lower half of the map height, otherwise -1.
                if (_cl_n.X == (FixedPoint) 0 && _cl_n.Y == (FixedPoint) 0)
                {
                    _cl_n.Y = o0.LogicalObject.GetPosition().Y <
                              (FixedPoint) GameCore.Instance.BattleManager.BattleMapHandler.Height /
                              FixedPoint.Two
                        ? FixedPoint.One
                        : -FixedPoint.One;
                }

                // Collision normal
                _cl_n *= _cl_d;

                // Collision with buildings
                if (o0.GetLogicCharacter().IsBuilding())
                {
                    o1.LogicalObject.Move(_cl_n, true);
                }
                else if (o1.GetLogicCharacter().IsBuilding())
                {
                    o0.LogicalObject.Move(-_cl_n, true);
                }
                else
                {
                    // p0 is o0's share of the total weight, and o0 moves by the other share p1.
                    // For example, with weights 1 and 3, p0 = 0.25 and p1 = 0.75. With depth d =
                    // 0.5 (radii 1 and 1 at distance 1.5), o0 moves 0.375 back and o1 moves 0.125
                    // forward.
                    _cl_p0 = _cl_weight0/(_cl_weight0 + _cl_weight1);
                    _cl_p1 = FixedPoint.One - _cl_p0;

                    o0.LogicalObject.Move(-_cl_n*_cl_p1, true);
                    o1.LogicalObject.Move(_cl_n*_cl_p0, true);
                }
            }
        }

        /// <summary>
        /// Finds the nearest character, measured from the character's own position, that lies in
        /// the swept corridor between ahead and ahead2 and passes the filters below. Returns null
        /// when none remains.
        /// </summary>
        public LogicCharacter GetMostThreatingObstacle(LogicCharacter character, FixedPointVector2 ahead,
            FixedPointVector2 ahead2)
        {
            LogicCharacter result = null;
            // a is 0.75 of the radius along the segment; shortening both ends by it and using the
            // same value as thickness keeps the corridor inside the two look-ahead points.
            var a = (ahead2 - ahead).Normalize()*
                    (character.GetRadius()*FixedPoint.Float075);
            // Characters that cannot attack troops consider obstacles of any side, while the
            // others consider only their own side.
            var objectPlayerType = !character.CanAttackTroops() ? LogicPlayerType.Any : character.GetPlayerType();
            var objects = GetObjectsInLineSegment(ahead + a, ahead2 - a,
                character.GetRadius()*FixedPoint.Float075, objectPlayerType, character.MoveType);

            foreach (var lc in objects)
            {
                // Troops are ignored as obstacles by characters whose maximum attack range is
                // below one unit.
                if (lc.IsTroop() && character.GetMaxAttackRange() < (FixedPoint) 1)
                    continue;

                if (lc.GetState() == LogicGameObject.State.Move && character.CanAttackTroops())
                    continue;

                // For characters that cannot attack troops, allies count only when they are not
                // troops. Enemies count only for a soaring character, and only enemy troops whose
                // weight is no more than Ten below its own.
                if (!character.CanAttackTroops())
                {
                    if (lc == character)
                        continue;

                    if (lc.GetPlayerType() == character.GetPlayerType())
                    {
                        if (lc.IsTroop())
                            continue;
                    }
                    else
                    {
                        if (!character.IsSoaring())
                        {
                            continue;
                        }

                        if (lc.IsBuilding())
                        {
                            continue;
                        }

                        if (!lc.IsTroop() || lc.GetWeight() - character.GetWeight() < -FixedPoint.Ten)
                        {
                            continue;
                        }
                    }
                }

                // Ties keep the earlier found object, because the comparison is strict.
                if (result == null ||
                    FixedPointVector2.DistanceSquared(character.GetPosition(), lc.GetPosition()) <
                    FixedPointVector2.DistanceSquared(character.GetPosition(), result.GetPosition()))
                {
                    result = lc;
                }
            }

            return result;
        }

        /// <summary>
        /// Floors the position to map units; the int overload then clamps it and maps it to a cell.
        /// </summary>
        private Cell GetCellByObjectPos(FixedPointVector2 pos)
        {
            return GetCellByObjectPos(pos.X.Floor(), pos.Y.Floor());
        }

        /// <summary>
        /// Clamping makes any off-map position resolve to an edge cell. For example, x = -3 becomes
        /// 0, giving cell 0, and x = 7 gives cell 3.
        /// </summary>
        private Cell GetCellByObjectPos(int x, int y)
        {
            // Since cell size is 2, we need to divide object coordinate by 2

            x = Math.Max(Math.Min(x, _battleManager.BattleMapHandler.Width - 1), 0) / 2;
            y = Math.Max(Math.Min(y, _battleManager.BattleMapHandler.Height - 1), 0) / 2;

            return _cells[x, y];
        }

        public LogicCharacter GetNearestEnemyObjectInSightRange(LogicCharacter obj)
        {
            // The search box has a half-size of floor(sight + radius) / 2 + 1 cells. For example,
            // sight 5 and radius 0.5 give 5 / 2 + 1 = 3, so up to a 7 by 7 block of cells is
            // scanned.
            var cell = GetCellByObjectPos(obj.GetPosition());

            // Get the size of the area where we're searching enemy

            var cellsToCheckSize = (obj.GetSightRange() + obj.GetRadius()).Floor()/2 + 1;

            // Define borders

            var minX = Math.Max(0, cell.X - cellsToCheckSize);
            var maxX = Math.Min(_width - 1, cell.X + cellsToCheckSize);
            var minY = Math.Max(0, cell.Y - cellsToCheckSize);
            var maxY = Math.Min(_height - 1, cell.Y + cellsToCheckSize);

            LogicCharacter result = null;
            LogicCharacter check = null;
            // Holds the squared distance of the current best match; it is only read once result is
            // set.
            var minDistance = FixedPoint.Zero;

            for (var x = minX; x <= maxX; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    for (var i = 0; i < _cells[x, y].GameObjects.Count; i++)
                    {
                        check = _cells[x, y].GameObjects[i].GetLogicCharacter();

                        // Checks

                        // Is it friend?
                        if (obj.GetPlayerType() == check.GetPlayerType() || obj.Number == check.Number)
                            continue;

                        // Can our object attack our objects?
                        if ((obj.TargetMoveType & check.MoveType) != check.MoveType)
                            continue;

                        // Check if our object ignore object by the reason its kind
                        if ((!obj.CanAttackBuildings() && check.IsBuilding()) ||
                            (!obj.CanAttackTroops() && check.IsTroop()))
                            continue;

                        // Does it dead?
                        if (check.IsAlmostDead())
                            continue;

                        // Calc distance to object
                        var mpos = obj.GetPosition();
                        // Squared distances are compared against squared thresholds throughout, so
                        // no square root is taken.
                        var dist = FixedPointVector2.DistanceSquared(mpos, check.GetPosition());

                        // Is it entered in sight range of our object?
                        var sight = obj.GetSightRange() + obj.GetRadius() + check.GetRadius();

                        // A target counts when its circle reaches within sight range of the edge
                        // of obj's circle.
                        if (dist > sight*sight)
                            continue;

                        // Minimum attack range

                        if (obj.GetMinAttackRange() > FixedPoint.Zero)
                        {
                            // With a minimum attack range, targets whose circles come closer than
                            // that range are excluded, leaving a ring of valid distances.
                            sight = obj.GetMinAttackRange() + obj.GetRadius() + check.GetRadius();

                            if (dist < sight*sight)
                                continue;
                        }

                        // Check if it closer that previous
                        if (result == null || dist < minDistance)
                        {
                            // A building listed in several cells may be met more than once, but it
                            // yields the same distance each time, so the result does not change.
                            result = check;
                            minDistance = dist;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new set of characters on playerType's side whose circles touch or overlap the
        /// circle of the given range around center. Unlike GetObjectsInLineSegment,
        /// LogicPlayerType.Any gets no special handling here.
        /// </summary>
        public HashSet<LogicCharacter> GetObjectsInRange(FixedPointVector2 center, FixedPoint range,
            LogicPlayerType playerType)
        {
            // The cell span is the shifted range, ceiled, plus one cell of margin on every side,
            // clamped to the grid.
            var characters = new HashSet<LogicCharacter>();

            // Get cell where object is
            var cell = GetCellByObjectPos(center);

            // How many cells should we check
            int cellsToCheckSize = (range >> 1).Ceil() + 1;

            // Define borders
            var minX = Math.Max(0, cell.X - cellsToCheckSize);
            var maxX = Math.Min(_width - 1, cell.X + cellsToCheckSize);
            var minY = Math.Max(0, cell.Y - cellsToCheckSize);
            var maxY = Math.Min(_height - 1, cell.Y + cellsToCheckSize);

            LogicCharacter check = null;

            characters.Clear();

            for (var x = minX; x <= maxX; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    for (var i = 0; i < _cells[x, y].GameObjects.Count; i++)
                    {
                        check = _cells[x, y].GameObjects[i].GetLogicCharacter();

                        // Ignore player
                        if (check.GetPlayerType() != playerType)
                            continue;

                        // Ignore double addition if object situated in few cells at one time
                        if (characters.Contains(check))
                            continue;

                        // Calc distance to object
                        var dist = FixedPointVector2.DistanceSquared(center, check.GetPosition());

                        // Is it entered in range of our spell?
                        var r = range + check.GetRadius();

                        // Touching counts: the comparison uses <=, so an edge exactly at the range
                        // is included.
                        if (dist <= r*r)
                        {
                            characters.Add(check);
                        }
                    }
                }
            }

            return characters;
        }

        /// <summary>
        /// Returns a new set of characters on playerType's side whose circles touch the triangle
        /// p0, p1, p2. Candidates are taken from the cells under the triangle's bounding box.
        /// </summary>
        public HashSet<LogicCharacter> GetObjectsInTriangle(FixedPointVector2 p0, FixedPointVector2 p1, FixedPointVector2 p2, LogicPlayerType playerType)
        {
            // Each bound is taken in map units, padded by one unit, clamped to the map, then
            // halved into a cell index. For example, X values of 3, 7 and 10 give min (2) / 2 = 1
            // and max (11) / 2 = 5.
            var minX = Math.Max(0,
                Math.Min(Math.Min(p0.X.Floor() - 1, p1.X.Floor() - 1), p2.X.Floor() - 1))/2;
            var maxX = Math.Min(_battleManager.BattleMapHandler.Width - 1,
                Math.Max(Math.Max(p0.X.Floor() + 1, p1.X.Floor() + 1), p2.X.Floor() + 1))/2;
            var minY = Math.Max(0,
                Math.Min(Math.Min(p0.Y.Floor() - 1, p1.Y.Floor() - 1), p2.Y.Floor() - 1))/2;
            var maxY = Math.Min(_battleManager.BattleMapHandler.Height - 1,
                Math.Max(Math.Max(p0.Y.Floor() + 1, p1.Y.Floor() + 1), p2.Y.Floor() + 1))/2;

            var characters = new HashSet<LogicCharacter>();

            LogicCharacter check = null;

            for (var x = minX; x <= maxX; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    for (var i = 0; i < _cells[x, y].GameObjects.Count; i++)
                    {
                        check = _cells[x, y].GameObjects[i].GetLogicCharacter();

                        // Ignore player
                        if (check.GetPlayerType() != playerType)
                            continue;

                        // Ignore double addition if object situated in few cells at one time
                        if (characters.Contains(check))
                            continue;

                        if (IsCircleIntersectsTriangle(check, p0, p1, p2))
                        {
                            characters.Add(check);
                        }
                    }
                }
            }

            return characters;
        }

        /// <summary>
        /// Tests, in order, whether a vertex lies in the circle, whether the centre lies inside the
        /// triangle, and whether the circle crosses an edge; any hit returns true.
        /// </summary>
        private static bool IsCircleIntersectsTriangle(LogicCharacter obj,
            FixedPointVector2 p0, FixedPointVector2 p1, FixedPointVector2 p2)
        {
            // For details please see http://www.phatcode.net/articles.php?id=459

            var va = obj.GetPosition() - p0;
            // rva, rvb and rvc are squared distance to a vertex minus radius squared; a value of
            // zero or below means that vertex is within the circle.
            var rva = va.GetLengthSquared() - obj.GetRadiusSquared();
            if (rva <= FixedPoint.Zero)
                return true;

            var vb = obj.GetPosition() - p1;
            var rvb = vb.GetLengthSquared() - obj.GetRadiusSquared();
            if (rvb <= FixedPoint.Zero)
                return true;

            var vc = obj.GetPosition() - p2;
            var rvc = vc.GetLengthSquared() - obj.GetRadiusSquared();
            if (rvc <= FixedPoint.Zero)
                return true;

            var sup = p1 - p0;
            var svb = p2 - p1;
            var sca = p0 - p2;

            // The three edge sign tests accept the centre as inside when it lies on the right of
            // every edge, which matches p0, p1, p2 given clockwise with Y up.
            if ((sup.Y*va.X - sup.X*va.Y >= FixedPoint.Zero) &&
                (svb.Y*vb.X - svb.X*vb.Y >= FixedPoint.Zero) &&
                (sca.Y*vc.X - sca.X*vc.Y >= FixedPoint.Zero))
                return true;

            // Aren't present in vertexes of triangle so we should check collision
            // with its sides

            FixedPoint u;

            // For each edge, u becomes the squared projection length over the squared edge length.
            // The check then requires that the projection falls inside the edge and that the
            // squared distance to the line is at most the radius squared.
            u = FixedPointVector2.Dot(va, sup);
            // A positive dot product means the centre projects past the edge's start. For example,
            // with sup = (4, 0), va = (2, 1) and radius 1: u = 8, la = 16 and u becomes 64 / 16 =
            // 4, which is below 16. Then rva = 5 - 1 = 4 <= 4, so a circle exactly touching the
            // edge is reported.
            if (u > FixedPoint.Zero)
            {
                var la = sup.GetLengthSquared();
                u = (u*u)/la;
                if ((u < la) && (rva <= u))
                    return true;
            }

            u = FixedPointVector2.Dot(vb, svb);
            if (u > FixedPoint.Zero)
            {
                var lb = svb.GetLengthSquared();
                u = (u*u)/lb;
                if ((u < lb) && (rvb <= u))
                    return true;
            }

            u = FixedPointVector2.Dot(vc, sca);
            if (u > FixedPoint.Zero)
            {
                var lc = sca.GetLengthSquared();
                u = (u*u)/lc;
                if ((u < lc) && (rvc <= u))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects characters whose circles, widened by thinkness, cross the segment p0 to p1,
        /// filtered by side (Any accepts all) and by sharing at least one MoveType bit. The
        /// returned set is the shared _gols_objects instance.
        /// </summary>
        public HashSet<LogicCharacter> GetObjectsInLineSegment(FixedPointVector2 p0, FixedPointVector2 p1,
            FixedPoint thinkness, LogicPlayerType playerType, LogicMoveType moveType)
        {
            // The box is the segment's extent padded by thinkness plus one unit, clamped to the
            // map, then halved into cell indices.
            var minX = Math.Max(0, Math.Min((p0.X - thinkness).Floor() - 1, (p1.X - thinkness).Floor() - 1))/2;
            var maxX = Math.Min(_battleManager.BattleMapHandler.Width - 1,
                Math.Max((p0.X + thinkness).Floor() + 1, (p1.X + thinkness).Floor() + 1))/2;
            var minY = Math.Max(0, Math.Min((p0.Y - thinkness).Floor() - 1, (p1.Y - thinkness).Floor() - 1))/2;
            var maxY = Math.Min(_battleManager.BattleMapHandler.Height - 1,
                Math.Max((p0.Y + thinkness).Floor() + 1, (p1.Y + thinkness).Floor() + 1))/2;
            LogicCharacter check = null;

            // Clearing here is what makes the previous call's result invalid once a new query is
            // made.
            _gols_objects.Clear();

            for (var x = minX; x <= maxX; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    for (var i = 0; i < _cells[x, y].GameObjects.Count; i++)
                    {
                        check = _cells[x, y].GameObjects[i].GetLogicCharacter();

                        // Ignore anyone if calling function isn't interested in player
                        if (playerType != LogicPlayerType.Any && check.GetPlayerType() != playerType)
                            continue;

                        // Ignore some types of troops
                        if ((check.MoveType & moveType) == 0)
                            continue;

                        // Ignore double addition if object situated in few cells at one time
                        if (_gols_objects.Contains(check))
                            continue;

                        if (IsCircleIntersectsLineSegment(check, p0, p1, thinkness))
                        {
                            _gols_objects.Add(check);
                        }
                    }
                }
            }

            return _gols_objects;
        }

        /// <summary>
        /// Solves |va + t * vd|^2 = (radius + thinkness)^2 as f(t) = a t^2 + b t + c and asks
        /// whether f drops below zero for some t in [0, 1]. The strict comparisons mean that a
        /// circle only grazing the segment does not count.
        /// </summary>
        private static bool IsCircleIntersectsLineSegment(LogicCharacter obj, FixedPointVector2 p0, FixedPointVector2 p1, FixedPoint thinkness)
        {
            var va = p0 - obj.GetPosition();
            var vb = p1 - obj.GetPosition();

            // For details please see at http://stackoverflow.com/a/1084899

            var vd = vb - va;
            // When p0 equals p1, a and b are zero, and the final branch reduces to c < 0, a plain
            // point-in-circle test.
            var a = vd.X*vd.X + vd.Y*vd.Y;
            var b = (va.X*vd.X + va.Y*vd.Y)*FixedPoint.Two;
            var c = va.X*va.X + va.Y*va.Y - FixedPoint.Sqr((obj.GetRadius() + thinkness));

            var mb = -b;

            // -b / 2a is where f is smallest. When that point is before t = 0, the closest point
            // of the segment is p0, so f(0) = c decides.
            if (mb < FixedPoint.Zero)
                return c < FixedPoint.Zero;
            // When the minimum lies within the segment, f goes below zero exactly when the
            // discriminant b^2 - 4ac is positive. For example, with a combined radius of 1, p0 =
            // (-2, 0.5) and p1 = (2, 0.5) around the origin: a = 16, b = -16, c = 3.25, and 4ac -
            // b^2 = 208 - 256 < 0, so the result is true.
            if (mb < FixedPoint.Two*a)
                return FixedPoint.Four*a*c - b*b < FixedPoint.Zero;

            // Otherwise the minimum is past t = 1, so the closest point is p1 and f(1) = a + b + c
            // decides.
            return a + b + c < FixedPoint.Zero;
        }

        #endregion

        /// <summary>
        /// Resolves a troop against the map tile under its centre and the tiles under eight probe
        /// points, each one radius away in the compass directions. The diagonal probes use the full
        /// radius on both axes. Missing tiles (null) and probes that land back on the centre tile
        /// are skipped.
        /// </summary>
        private void CollideWithMap(LogicCharacter character)
        {
            // Map tiles are one unit wide, unlike the two-unit collision cells.
            var mapCell = _battleManager.BattleMapHandler.Map.GetCell(character.GetPosition());

            if (mapCell == null)
                return;

            // Check collision for current cell
            CollideWithMapCell(character, mapCell);

            // Check collision for nearest cells

            MapCell nearpos;

            // Each push moves the character, so later probes are computed from its updated
            // position.
            nearpos = _battleManager.BattleMapHandler.Map.GetCell(character.GetPosition().X.ToInt(), (character.GetPosition().Y + character.GetRadius()).ToInt()); // North
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X - character.GetRadius()).ToInt(), character.GetPosition().Y.ToInt()); // West
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X + character.GetRadius()).ToInt(), character.GetPosition().Y.ToInt()); // East
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell(character.GetPosition().X.ToInt(), (character.GetPosition().Y - character.GetRadius()).ToInt()); // South
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X - character.GetRadius()).ToInt(), (character.GetPosition().Y + character.GetRadius()).ToInt()); // North West
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X + character.GetRadius()).ToInt(), (character.GetPosition().Y + character.GetRadius()).ToInt()); // North East
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X - character.GetRadius()).ToInt(), (character.GetPosition().Y - character.GetRadius()).ToInt()); // South West
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }

            nearpos = _battleManager.BattleMapHandler.Map.GetCell((character.GetPosition().X + character.GetRadius()).ToInt(), (character.GetPosition().Y - character.GetRadius()).ToInt()); // South East
            if (nearpos != null)
            {
                if (nearpos.X != mapCell.X || nearpos.Y != mapCell.Y)
                {
                    CollideWithMapCell(character, nearpos);
                }
            }
        }

        /// <summary>
        /// Pushes a character out of a blocking tile (Block, or Water for a character that is not
        /// soaring); other tile types do nothing.
        /// </summary>
        private static void CollideWithMapCell(LogicCharacter character, MapCell mapCell)
        {
            // The tile spans [X, X + 1] on each axis.
            if (mapCell.CellType == MapCellType.Block || (mapCell.CellType == MapCellType.Water && !character.IsSoaring()))
            {
                // xy is the offset from the tile centre to the character's centre.
                var xy = new FixedPointVector2(character.GetPosition().X - ((FixedPoint) mapCell.X + HalfRect),
                    character.GetPosition().Y - ((FixedPoint) mapCell.Y + HalfRect));
                var result = FixedPointVector2.Zero;
                // Per axis, xyAbs is the distance beyond the tile's edge; it is negative when the
                // centre lies within the tile's span on that axis.
                var xyAbs = new FixedPointVector2(FixedPoint.Abs(xy.X) - HalfRect, FixedPoint.Abs(xy.Y) - HalfRect);

                // When the centre is inside the tile, the character is pushed straight out from
                // the tile centre until radius plus half a tile separates them. If it sits exactly
                // on the centre, it is pushed along the Y axis instead.
                if (character.GetPosition().X.ToInt() == mapCell.X &&
                    character.GetPosition().Y.ToInt() == mapCell.Y)
                {
                    // For example, with xy = (0.3, 0) and radius 0.5, the push is (1, 0) * (0.5 +
                    // 0.5 - 0.3) = 0.7, leaving the centre 1.0 from the tile centre.
                    var length = xy.GetLength();

                    result = length == FixedPoint.Zero
                        ? new FixedPointVector2(FixedPoint.Zero, HalfRect + character.GetRadius())
                        : (xy/length)*(HalfRect + character.GetRadius() - length);
                }
                else if (xyAbs.X <= character.GetRadius() && xyAbs.Y <= character.GetRadius() &&
                         xyAbs.X >= -character.GetRadius() && xyAbs.Y >= -character.GetRadius())
                {
                    // When the centre is within the tile's span on one axis, only the other axis
                    // is pushed, by the radius minus the gap to the edge. For example, for a tile
                    // at (5, 5), a centre at (6.8, 5.4) and radius 1: xyAbs = (0.8, -0.4), so X is
                    // pushed by 1 - 0.8 = 0.2 to 7.0, exactly one radius from the edge at 6.
                    if (xyAbs.X < FixedPoint.Zero || xyAbs.Y < FixedPoint.Zero)
                    {
                        if (FixedPoint.Abs(xyAbs.X) < character.GetRadius() && xyAbs.Y < FixedPoint.Zero)
                        {
                            result.X = xy.X*xyAbs.X < FixedPoint.Zero ? -FixedPoint.One : FixedPoint.One;
                            result.X = result.X*(character.GetRadius() - FixedPoint.Abs(xyAbs.X));
                        }
                        else if (FixedPoint.Abs(xyAbs.Y) < character.GetRadius() && xyAbs.X < FixedPoint.Zero)
                        {
                            result.Y = xy.Y*xyAbs.Y < FixedPoint.Zero ? -FixedPoint.One : FixedPoint.One;
                            result.Y = result.Y*(character.GetRadius() - FixedPoint.Abs(xyAbs.Y));
                        }
                    }
                    else if (xyAbs.GetLengthSquared() < character.GetRadiusSquared())
                    {
                        // Near a corner, xyAbs is the vector from that corner to the centre. When
                        // it is shorter than the radius, the push covers the missing distance,
                        // along the direction from the tile centre rather than from the corner.
                        result = xy.Normalize()*(character.GetRadius() - xyAbs.GetLength());
                    }
                }

                if (result != FixedPointVector2.Zero)
                {
                    // A zero result means no overlap was found, and no move is made.
                    character.Move(result, true);
                }
            }
        }
    }
}
