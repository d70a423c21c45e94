/*
 * Moves a character toward its target each tick and plays out push impulses. ProcessMove asks the
 * map for a waypoint when no path is held, and TestDirection probes ahead for an obstacle and
 * swaps in a detour point. MoveToWaypoint steps, turns, and drops the path on arrival so the next
 * tick plans again. A turn direction is chosen once per obstacle encounter and kept until 40 ticks
 * pass without a new one. SetPushImpulse accumulates pushes, and TickPush, which runs separately
 * from Tick, plays them out with linear falloff.
 */
using Mathfp;

namespace Assets.Scripts.Logic.Component
{
    public class MoveComponent : LogicComponent
    {
        /// <summary>
        /// The two probe points sit one and three radii ahead along the travel direction.
        /// </summary>
        private static readonly FixedPoint MIN_AHEAD_MULTIPLIER = FixedPoint.One;
        private static readonly FixedPoint MAX_AHEAD_MULTIPLIER = FixedPoint.Three;

        private FixedPointVector2 currentDestination;
        private bool hasPath;
        private int lastObstacleTick;
        /// <summary>
        /// Number of ticks without a new obstacle after which the chosen turn direction is cleared.
        /// </summary>
        private static readonly ushort turnDirectionTickThreshold = 40;
        /// <summary>
        /// Turn direction for each floored X cell. It has 18 entries, so X must floor to 0 through
        /// 17 when it is read.
        /// </summary>
        private static sbyte[] turnDirectionHackFromX = new sbyte[]
                                                        {
                                                            1,
                                                            1,
                                                            1,
                                                            1,
                                                            -1,
                                                            -1,
                                                            -1,
                                                            -1,
                                                            -1,
                                                            1,
                                                            1,
                                                            1,
                                                            1,
                                                            1,
                                                            -1,
                                                            -1,
                                                            -1,
                                                            -1
                                                        };

        private LogicCharacter _parent;
        private static readonly FixedPoint targetAllowedShiftBeforeRecalculate = FixedPoint.Float075;
        private FixedPointVector2 _pushImpulse;
        private int _maxPushInterval;
        private int _pushInterval;
        /// <summary>
        /// 0 means undecided; 1 and -1 select which side obstacles are passed on.
        /// </summary>
        private int currentTurnDirection;
        private const sbyte turnDirectionZoneYRangeFormCenter = 5;

        public MoveComponent(LogicGameObject parent)
            : base(Kind.Move, parent)
        {
            _parent = (LogicCharacter) parent;
        }

        /// <summary>
        /// The result is clamped to 2 through 10 ticks whatever the weight, so a push always lasts
        /// at least two ticks.
        /// </summary>
        public override void Activate()
        {
            var pushTicks = _parent.GetWeight() >> 7;
            pushTicks = FixedPoint.One - pushTicks;
            pushTicks <<= 4;
            _maxPushInterval = FixedPoint.Clamp(pushTicks - (FixedPoint) 1, FixedPoint.Two,
                ((FixedPoint) 10)).ToInt();
            _pushImpulse = FixedPointVector2.Zero;
            _pushInterval = 0;
            lastObstacleTick = 0;
        }

        /// <summary>
        /// Movement runs only in Move state and is skipped while a freeze or a zero move-speed
        /// modifier disables it.
        /// </summary>
        public override void Tick()
        {
            if (_parent.GetState() != LogicGameObject.State.Move)
            {
                return;
            }

            if (_parent.BuffComponent.IsMoveDisabledByBuff())
            {
                return;
            }

            ProcessMove();
        }

        /// <summary>
        /// Called separately from Tick; the same disabling rule applies to pushes.
        /// </summary>
        public void TickPush()
        {
            if (_parent.GetState() != LogicGameObject.State.Push)
            {
                return;
            }

            if (_parent.BuffComponent.IsMoveDisabledByBuff())
            {
                return;
            }

            ProcessPush();
        }

        /// <summary>
        /// Forces the next ProcessMove to ask the map for a fresh waypoint.
        /// </summary>
        public void ResetPath()
        {
            hasPath = false;
        }

        /// <summary>
        /// Returns true when the straight line to the waypoint is clear. Otherwise avoidWaypoint is
        /// a detour beside the obstacle. The loop runs at most twice, so a blocked detour is
        /// replaced once more and then returned without a further check.
        /// </summary>
        private bool TestDirection(FixedPointVector2 waypoint, out FixedPointVector2 avoidWaypoint)
        {
            var parent = _parent;
            var isAvoidDirection = true;
            var iteration = 2;
            while (iteration > 0)
            {
                var direction = waypoint - parent.GetPosition();
                var magnitude = direction.Magnitude;
                direction /= magnitude;
                var position = parent.GetPosition();
                var ahead =
                    position + direction * parent.GetRadius() *
                    MIN_AHEAD_MULTIPLIER;
                var position2 = parent.GetPosition();
                var ahead2 =
                    position2 + direction * parent.GetRadius() *
                    MAX_AHEAD_MULTIPLIER;
                // When the waypoint is nearer than a probe distance, that probe is pulled back
                // onto the waypoint so it never overshoots.
                if (parent.GetRadius() * MIN_AHEAD_MULTIPLIER > magnitude)
                {
                    ahead = waypoint;
                }

                if (parent.GetRadius() * MAX_AHEAD_MULTIPLIER > magnitude)
                {
                    ahead2 = waypoint;
                }

                parent.Ahead = ahead;
                parent.Ahead2 = ahead2;
                var mostThreatingObstacle =
                    GameCore.Instance.BattleManager.CollisionHandler.GetMostThreatingObstacle(parent,
                        ahead, ahead2);
                if (mostThreatingObstacle == null)
                {
                    break;
                }

                isAvoidDirection = false;
                var side = new FixedPointVector2(direction.Y, -direction.X);
                // Chosen once and then kept, so later obstacles are passed on the same side until
                // ProcessMove clears it.
                if (currentTurnDirection == 0)
                {
                    sbyte cellX;
                    var position3 = parent.GetPosition();
                    cellX = (sbyte) position3.X.Floor();
                    sbyte cellY;
                    var position4 = parent.GetPosition();
                    cellY = (sbyte) position4.Y.Floor();
                    // In rows 11 to 21 a grounded character takes its side from the X table,
                    // mirrored from row 16 upward. Soaring characters and other rows use the cross
                    // product sign instead: -1 when it is positive, 1 otherwise.
                    if (!parent.IsSoaring() && cellY >= 11 && cellY <= 21)
                    {
                        currentTurnDirection = turnDirectionHackFromX[cellX];
                        if (cellY >= 16)
                        {
                            currentTurnDirection = -currentTurnDirection;
                        }
                    }
                    else
                    {
                        var toObstacle = mostThreatingObstacle.GetPosition() - _parent.GetPosition();
                        currentTurnDirection =
                            !(FixedPointVector2.Cross3D(toObstacle, direction) > (FixedPoint) 0)
                                ? 1
                                : -1;
                    }
                }

                if (currentTurnDirection == -1)
                {
                    side = -side;
                }

                // The detour point sits beside the obstacle's center at the sum of both radii, so
                // the two circles just touch there. Example: radii of 0.5 and 1 put it 1.5 from
                // the obstacle's center.
                waypoint = side * (GetParent().GetRadius() + mostThreatingObstacle.GetRadius()) +
                           mostThreatingObstacle.GetPosition();
                iteration--;
            }

            avoidWaypoint = waypoint;
            return isAvoidDirection;
        }

        /// <summary>
        /// Steps first along the current direction, then checks for obstacles again. A detour only
        /// replaces currentDestination for later ticks; this tick's turn still aims at the given
        /// waypoint.
        /// </summary>
        private void MoveToWaypoint(Mathfp.FixedPointVector2 waypoint)
        {
            var listener = _parent.GetListener();
            var gameObjectBase = _parent.GetGameObjectBase();
            var moveSpeed = _parent.GetMoveSpeed();
            var num = moveSpeed.ToFloat();
            var originalMoveSpeed = _parent.GetOriginalMoveSpeed();
            // Animation speed follows the buffed speed over the original speed. Example: 1.5 over
            // 3 plays at half speed.
            listener.SetTimeScale(gameObjectBase, num / originalMoveSpeed.ToFloat());
            _parent.Move(_parent.GetDirection() * _parent.GetMoveSpeed(), false);
            if (!TestDirection(waypoint, out FixedPointVector2 avoidWaypoint))
            {
                currentDestination = avoidWaypoint;
            }

            var fixedPointVector2 = waypoint - _parent.GetPosition();
            var normalized = fixedPointVector2.Normalize();
            var direction = normalized;
            _parent.SetRotation(FixedPoint.Atan2(direction.Y, direction.X));
            var position = _parent.GetPosition();
            // Arrival uses a square box of one radius on each axis, not a circular distance.
            // Reaching it drops the path, so the next tick plans again.
            if (FixedPoint.Abs(position.Y - waypoint.Y) < _parent.GetRadius() &&
                FixedPoint.Abs(_parent.GetPosition().X - waypoint.X) < _parent.GetRadius())
            {
                hasPath = false;
            }
        }

        /// <summary>
        /// Impulses add up, and each new one restarts the full countdown.
        /// </summary>
        public void SetPushImpulse(FixedPointVector2 impulse)
        {
            _pushImpulse += impulse;
            _pushInterval = _maxPushInterval;
        }

        public FixedPointVector2 GetPushImpulse()
        {
            return _pushImpulse;
        }

        public int GetPushInterval()
        {
            return _pushInterval;
        }

        /// <summary>
        /// The step shrinks linearly. Example: with a maximum of 4, the parent moves 4/4, 3/4, 2/4
        /// and 1/4 of the impulse, then the impulse is cleared and the state returns to Idle.
        /// </summary>
        private void ProcessPush()
        {
            if (_pushInterval > 0)
            {
                FixedPoint falloff = _pushInterval / (FixedPoint) _maxPushInterval;
                _parent.Move(_pushImpulse * falloff, true);
                _pushInterval--;
                if (_pushInterval == 0)
                {
                    _pushImpulse = FixedPointVector2.Zero;
                    _parent.SetState(LogicGameObject.State.Idle);
                }
            }
        }

        /// <summary>
        /// Zeroing one axis leaves any remaining push ticks moving only along the other axis.
        /// </summary>
        public void DiscardHorizontalPush()
        {
            _pushImpulse.X = FixedPoint.Zero;
        }

        public void DiscardVerticalPush()
        {
            _pushImpulse.Y = FixedPoint.Zero;
        }

        /// <summary>
        /// A new waypoint is fetched only when no path is held and a target exists; without a
        /// target the character keeps walking any existing path.
        /// </summary>
        public void ProcessMove()
        {
            if (!hasPath && _parent.GetTarget() != null)
            {
                currentDestination = GameCore.Instance.BattleManager.BattleMapHandler.FindWaypoint(_parent,
                    _parent.GetTarget());
                if (!TestDirection(currentDestination, out FixedPointVector2 avoidWaypoint))
                {
                    currentDestination = avoidWaypoint;
                    lastObstacleTick = GameCore.Instance.BattleManager.CurrentTick;
                }

                hasPath = true;
                // Clearing the turn direction is checked only when planning, 40 ticks after the
                // last obstacle found here. Detours found in MoveToWaypoint do not update that
                // tick.
                if (currentTurnDirection != 0 && GameCore.Instance.BattleManager.CurrentTick - lastObstacleTick >=
                    turnDirectionTickThreshold)
                {
                    currentTurnDirection = 0;
                }
            }

            if (hasPath)
            {
                MoveToWaypoint(currentDestination);
            }
        }

        /// <summary>
        /// A missing target reports true so the caller can plan again; a main building never counts
        /// as moved.
        /// </summary>
        public bool IsTargetMovedFromEndCell()
        {
            var target = _parent.GetTarget();
            if (target == null)
            {
                return true;
            }

            if (target.IsMainBuilding())
            {
                return false;
            }

            var position = target.GetPosition();
            // True here means the target is no longer within 0.75 of the end point.
            return !FixedPointVector2.FastInRangeCheck(currentDestination, position,
                targetAllowedShiftBeforeRecalculate);
        }

        /// <summary>
        /// Tests whether the segment from (x1,y1) to (x2,y2) passes strictly inside the circle of
        /// radius R at (xC,yC). With the circle moved to the origin, the squared distance along the
        /// segment minus R squared is a t² + b t + c for t from 0 to 1. The branches test t=0, the
        /// interior minimum or t=1, depending on where the minimum falls.
        /// </summary>
        private static bool CommonSectionCircle(FixedPoint x1, FixedPoint y1, FixedPoint x2, FixedPoint y2,
            FixedPoint xC, FixedPoint yC, FixedPoint R)
        {
            x1 -= xC;
            y1 -= yC;
            x2 -= xC;
            y2 -= yC;
            var dx = x2 - x1;
            var dy = y2 - y1;
            var a = dx * dx + dy * dy;
            var b = FixedPoint.Two * (x1 * dx + y1 * dy);
            var c = x1 * x1 + y1 * y1 - R * R;
            if (-b < (FixedPoint) 0)
            {
                return c < (FixedPoint) 0;
            }

            // Example: the segment (0,0) to (4,0) against a circle of radius 2 at (2,1) gives
            // a=16, b=-16 and c=1. The minimum lies inside the segment, and 64 - 256 < 0, so they
            // intersect.
            if (-b < FixedPoint.Two * a)
            {
                return FixedPoint.Four * a * c - b * b < (FixedPoint) 0;
            }

            return a + b + c < (FixedPoint) 0;
        }
    }
}
