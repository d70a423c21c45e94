/*
 * Simulates one battle unit or building on fixed-point math, where each Tick caches the target
 * position, advances a state machine, turns the facing by a bounded step and runs interval
 * summons. Health, movement and combat components are created only when the data gives a nonzero
 * health, speed or attack damage, while the buff component is always added and scales speed,
 * damage and intervals. A target is held as a reference plus the Number it had when assigned, so a
 * reference whose Number has since changed counts as lost. SetState runs entry actions for the new
 * state and exit actions for the old one before the base class stores it, and Activate resets all
 * per-life fields.
 */
using Assets.Scripts.Logic.Component;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Shared;
using Mathfp;
using System;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class LogicCharacter : LogicGameObject
    {
        /// <summary>
        /// Minimum tick gap between two burns in BurnIfNeeded: a building last burned at tick 200
        /// burns again at tick 210 or later.
        /// </summary>
        private static readonly ushort BURN_INTERVAL = 10;
        /// <summary>
        /// Threshold on the dot product of the facing and the normalized direction to the target;
        /// InFrontOfTarget reports true when the dot product is at or above it.
        /// </summary>
        private static readonly FixedPoint viewAngleCos = FixedPoint.Float075;
        public FixedPointVector2 Ahead;
        public FixedPointVector2 Ahead2;
        private LogicCharacterData _data;
        /// <summary>
        /// Latch that lets the OnHalfLife summon fire at most once per life; Activate clears it.
        /// </summary>
        private bool _isSummonOnHalfLifeConditionSatisfied;
        /// <summary>
        /// Value of _localTick at which a pending interval summon spawns; Update sets it, and
        /// Activate sets it to -1.
        /// </summary>
        private int _deployWithIntervalTick;
        private ushort _lastBurnTick;
        /// <summary>
        /// Rotation the unit is turning toward; UpdateRotation moves _currentRotation toward it by
        /// at most the rotate speed each tick.
        /// </summary>
        private FixedPoint _expectedRotation;
        /// <summary>
        /// Set from outside through SetAlmostDead; IsTargetAlive treats a target with this flag as
        /// dead, so attackers drop it before its health reaches zero.
        /// </summary>
        private bool _isAlmostDead;
        /// <summary>
        /// Added to the data max attack range in GetMaxAttackRange; SetState raises it to one while
        /// a RangeFlowTriangle attacker is in Attack and sets it back to zero when the attacker
        /// leaves Attack.
        /// </summary>
        public FixedPoint AdditionalAttackRange;
        /// <summary>
        /// Unit vector of the current facing, recomputed from the rotation whenever the rotation
        /// changes.
        /// </summary>
        private FixedPointVector2 _direction;
        private SummonOptions _summonOptions = new SummonOptions();
        private bool _isMainBuilding;
        private LogicCharacter _target;
        /// <summary>
        /// Number the target had when it was assigned; comparing it with target.Number tells
        /// whether the stored reference still means the same object.
        /// </summary>
        private ushort _targetNumber;
        /// <summary>
        /// Last known target position, refreshed every Tick while the target is not lost and
        /// returned as a fallback once it is.
        /// </summary>
        private FixedPointVector2 _lastTargetPosition;

        public LogicCharacter(LogicCharacterData data) : base(data)
        {
            _data = data;
            // Setup reads _data, so it must run after the assignment above.
            Setup();
        }

        public SummonOptions GetSummonOptions()
        {
            return _summonOptions;
        }

        public void SetSummonOptions(SummonOptions options)
        {
            // Calls Copy on the held instance instead of replacing it, so a reference returned
            // earlier by GetSummonOptions stays the same object.
            _summonOptions.Copy(options);
        }

        public override void SetData(LogicGameObjectData data)
        {
            if (data == null)
            {
                Debug.LogError("Can't SetData: Source data is null.");
                return;
            }
             // The base class gets the new data before the cast below, so it holds that data even
             // when the cast to LogicCharacterData fails.
             base.SetData(data);
            _data = data as LogicCharacterData;
            if (_data == null)
            {
                Debug.LogError("Can't SetData: Expected data type is " + _data.GetType() + ". CardId: " + data.GetCardId());
            }
        }

        /// <summary>
        /// Resets every per-life field so that a re-activated object starts with no target, no
        /// pending summons and default facing.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            _isAlmostDead = false;
            // Starting the burn timer at activation makes the first burn come BURN_INTERVAL ticks
            // after activation rather than on the first tick.
            _lastBurnTick = GameCore.Instance.BattleManager.CurrentTick;
            _isSummonOnHalfLifeConditionSatisfied = false;
            ClearTarget();
            _summonOptions.Reset();
            AdditionalAttackRange = FixedPoint.Zero;
            _deployWithIntervalTick = -1;
            _expectedRotation = FixedPoint.Zero;
            _direction = FixedPointVector2.Identity;
            Ahead = FixedPointVector2.Zero;
            Ahead2 = FixedPointVector2.Zero;
            _target = null;
            _targetNumber = UInt16.MaxValue;
            _isMainBuilding = false;
        }

        public override void Tick()
        {
            // Runs before UpdateState so that the cached position is current before targeting can
            // lose or replace the target this tick.
            if (!IsTargetLost()) _lastTargetPosition = _target.GetPosition();

            // State is updated before rotation, so a rotation requested on entering Aim starts
            // turning in the same tick.
            UpdateState();
            UpdateRotation();
            Update();

            // _localTick stops while frozen, which pauses the interval summon schedule in Update.
            if (!BuffComponent.IsFreezed())
            {
                _localTick++;
            }
        }

        /// <summary>
        /// Damage first passes through the buff component; a dead unit ignores it.
        /// </summary>
        public void ReceiveDamage(FixedPoint damage)
        {
            try
            {
                if (IsAlive())
                {
                    HealthComponent.ReceiveDamage(BuffComponent.ProcessIncomingDamage(damage));
                    // Moves the unit to Death or triggers the half-life summon.
                    CheckHealth();
                }
            }
            catch (Exception e)
            {
                // Writes out the combat log before the exception is thrown on.
                Log.CombatLog.Flush();
                throw e;
            }
        }

        /// <summary>
        /// Enters Death at zero health; otherwise checks the one-time half-life summon, e.g. with
        /// max health 1000 it fires the first time health is 500 or less.
        /// </summary>
        private void CheckHealth()
        {
            if (!IsAlive())
            {
                SetState(State.Death);
                // Returning here keeps a dying unit from also firing the half-life summon.
                return;
            }

            // На 50% хп призываем указанного мелкого чара
            if (GetSummonCondition() == LogicSummonCondition.OnHalfLife && !_isSummonOnHalfLifeConditionSatisfied &&
                HealthComponent.Health <= GetMaxHealth() / FixedPoint.Two)
            {
                _isSummonOnHalfLifeConditionSatisfied = true;
                SummonCharacter();
                GetListener().OnHalfLifeSummon(GetGameObjectBase());
            }
        }

        /// <summary>
        /// Component presence follows the data, e.g. a unit with zero speed has no MoveComponent,
        /// which is why Push and the push getters check it for null.
        /// </summary>
        private void Setup()
        {
            HealthComponent healthComponent;
            MoveComponent moveComponent;
            CombatComponent combatComponent;

            if (_data.Health != FixedPoint.Zero)
            {
                healthComponent = new HealthComponent(this);
                AddComponent(healthComponent);
            }
            if (_data.Speed != FixedPoint.Zero)
            {
                moveComponent = new MoveComponent(this);
                AddComponent(moveComponent);
            }
            if (_data.AttackDamage != FixedPoint.Zero)
            {
                combatComponent = new CombatComponent(this);
                AddComponent(combatComponent);
            }
            // The buff component is always added, since intervals, speed, damage and freezing are
            // read through it unconditionally.
            BuffComponent buffComponent = new BuffComponent(this);
            AddComponent(buffComponent);
        }

        /// <summary>
        /// Runs the OnDeployWithInterval summon: e.g. with summon interval 100 and shot delay 20,
        /// the attack animation plays at local ticks 0, 100 and 200, and units spawn at 20, 120 and
        /// 220.
        /// </summary>
        private void Update()
        {
            if (GetSummonCondition() == LogicSummonCondition.OnDeployWithInterval)
            {
                if (!BuffComponent.IsFreezed())
                {
                    // The modulo test is true at _localTick 0, so the first cycle starts right
                    // away.
                    if (_localTick%GetSummonInterval() == 0)
                    {
                        _listener.PlayAttackOnce(GetGameObjectBase());
                        _deployWithIntervalTick = _localTick + GetOriginalShotDelayInterval();
                    }

                    if (_deployWithIntervalTick == _localTick)
                    {
                        // Spawn point is pushed one radius along Y, forward for player A and
                        // backward for the other side.
                        FixedPoint playerDir = GetPlayerType() != LogicPlayerType.A ? -FixedPoint.One : FixedPoint.One;

                        var position = GetPosition();
                        position.Y = position.Y + GetRadius() * playerDir;
                        GameCore.Instance.BattleManager.LogicSummoner.SummonCharacter(GetSummonCardId(), GetSummonLevel(),
                            position, GetPlayerType(), GetSummonCount(), GetSummonOptionsForProducedCharacters(), true);

                        // Plays the Factory scale effect each time the delayed spawn runs.
                        GetListener().PlayScaleFX(GetGameObjectBase(), LorbeRen.ScaleFXTypes.Factory);
                    }
                }
            }
        }

            private void UpdateState()
        {
            // Death and GameOver are final here, so every later tick returns at once.
            if (GetState() == State.GameOver || GetState() == State.Death)
            {
                // Ничего не делаем. Объект мертв, ничего быть не должно с ним.
                return;
            }

            // Once a winner is set, each object on the losing side enters Death and every other
            // object enters GameOver, which stops the battle from advancing further.
            if (GameCore.Instance.BattleManager.WinnerType != LogicPlayerType.Unknown)
            {
                // Заморозка всех объектов в бою, не позволяет бою тикать.
                if (GameCore.Instance.BattleManager.LoserType == GetPlayerType())
                {
                    SetState(State.Death);
                }
                else
                {
                    SetState(State.GameOver);
                }
                return;
            }

            switch (GetState())
            {
                case State.Prepare:
                    // Prepare lasts DeployInterval ticks from _spawnTick: spawned at tick 50 with
                    // interval 30, the unit becomes Idle at tick 80.
                    if (_spawnTick + _data.DeployInterval <= GameCore.Instance.BattleManager.CurrentTick)
                    {
                        SetState(State.Idle);
                    }
                    break;
                case State.Idle:
                    // A non-building leaves Idle for Move at once but still searches for a target
                    // in the same tick.
                    if (!IsBuilding()) SetState(State.Move);
                    FindAndCheckTarget();
                    break;
                case State.Move:
                    FindAndCheckTarget();
                    break;
                case State.Aim:
                    FindAndCheckTarget();
                    break;
                case State.Attack:
                    // Targeting is only re-evaluated when no attack is running, so an attack in
                    // progress is not cut short.
                    if (CanChangeState()) FindAndCheckTarget();
                    break;
                case State.Push:
                    break;
                default:
                    
                    break;
            }
            // Outside Push and while not frozen, the soft pause is switched off again every tick.
            if (GetState() != State.Push && !BuffComponent.IsFreezed())
            {
                GetListener().ProcessAnimatorAction(AnimatorActions.SoftPause_OFF, GetGameObjectBase());
            }
        }

        /// <summary>
        /// Picks the nearest enemy in sight; if none is found, a non-building falls back to the
        /// opponent main building, while a building keeps whatever target it had.
        /// </summary>
        private void FindTarget()
        {
            var attackable = GameCore.Instance.BattleManager.CollisionHandler.GetNearestEnemyObjectInSightRange(this);

            if (attackable != null)
            {
                SetTarget(attackable);
            }
            else
            {
                if (!IsBuilding())
                    SetTarget(GameCore.Instance.BattleManager.GetOpponentMainBuilding(GetPlayerType()).GetLogicCharacter());
            }
        }

        /// <summary>
        /// Drops a dead or reused target, then compares the edge-to-edge distance with the attack
        /// range to enter or leave the attack states.
        /// </summary>
        private void CheckTarget()
        {
            if (!IsTargetAlive())
            {
                // Clears the target after the state change, so the next FindTarget call can choose
                // a fresh one.
                SetState(IsBuilding() ? State.Idle : State.Move);
                SetTarget(null);
                return;
            }

            // Distance is measured between surfaces; a DropProjectile attacker measures from its
            // own center. Example: centers 5 apart, attacker radius 1, target radius 0.5 gives
            // 3.5, and overlapping bodies give zero.
            FixedPoint attackerSurfaceRad = GetAttackType() != LogicAttackType.DropProjectile? GetRadius(): FixedPoint.Zero;
            FixedPoint distance = FixedPoint.Max(FixedPoint.Zero, FixedPointVector2.Distance(GetPosition(), GetTarget().GetPosition())
                - attackerSurfaceRad - GetTarget().GetRadius());

             // Both range ends are inclusive.
             bool inAttackRange = distance >= GetMinAttackRange() && distance <= GetMaxAttackRange();

            if (!IsInAttackState())
            {
                if (inAttackRange)
                {
                    SetState(State.Aim);
                    CombatComponent.TargetCaptured();
                }
                // A moving unit recomputes its path when the target has left the end cell of the
                // current path.
                if(!IsBuilding() && MoveComponent.IsTargetMovedFromEndCell())
                    MoveComponent.ResetPath();
            }
            else
            {
                if (!inAttackRange)
                {
                    // Leaving range during Aim or Attack returns a building to Idle and any other
                    // unit to Move.
                    SetState(IsBuilding() ? State.Idle : State.Move);
                }
            }
        }

        private void FindAndCheckTarget()
        {
            // Frozen units neither check nor search for targets.
            if (BuffComponent.IsFreezed()) return;

            // Buildings with neither damage nor attack range never target anything.
            if (IsBuilding() && GetAttackDamage() == FixedPoint.Zero && GetMaxAttackRange() == FixedPoint.Zero) return;

            if (GetTarget() != null)
            {
                CheckTarget();
            }

            // A new search runs only outside the attack states, so a unit that is aiming or
            // attacking keeps its target.
            if (!IsInAttackState())
            {
                FindTarget();
            }
        }

        /// <summary>
        /// The first switch runs entry actions for the new state and the second runs exit actions
        /// for the old one; nothing runs when the state is unchanged, and the base class records
        /// the change last.
        /// </summary>
        public override void SetState(State state)
        {
            if (state != GetState())
            {
                switch (state)
                {
                    case State.Stasis:
                        BuffComponent.AnimateSpellBuffs(true);
                        break;
                    case State.Death:
                        // Entering Death registers with the collision handler with true; leaving
                        // Unknown registers with false.
                        GameCore.Instance.BattleManager.CollisionHandler.RegisterGameObjectInLists(GetGameObjectBase(), true);
                        break;
                    case State.Aim:
                        CombatComponent.RotateToTarget();
                        break;
                    case State.Attack:
                        if (GetAttackType() == LogicAttackType.RangeFlowTriangle)
                        {
                            AdditionalAttackRange = FixedPoint.One;
                        }
                        break;
                    case State.Prepare:
                        FixedPoint rotation;
                        // Units of the local player face PI/2 and opposing units face 3PI/2; the
                        // two are swapped when the logic coordinates are inverted.
                        if (!GameCore.Instance.BattleManager.InvertedLogicCoordinates)
                        {
                            if (GetPlayerType() == GameCore.Instance.BattleManager.PlayerType)
                            {
                                rotation = FixedPoint.PIDiv2;
                            }
                            else
                            {
                                rotation = FixedPoint.PI + FixedPoint.PIDiv2;
                            }
                        }
                        else
                        {
                            if (GetPlayerType() == GameCore.Instance.BattleManager.PlayerType)
                            {
                                rotation = FixedPoint.PI + FixedPoint.PIDiv2;
                            }
                            else
                            {
                                rotation = FixedPoint.PIDiv2;
                            }
                        }
                        SetRotation(rotation);
                        // The current rotation is snapped to the requested one, so a newly
                        // deployed unit does not visibly turn on spawn.
                        _currentRotation = _expectedRotation;
                        _direction = FixedPointVector2.Identity.Rotate(rotation);
                        _listener.RotationChanged(GetGameObjectBase());
                        break;
                }

                switch (GetState())
                {
                    case State.Push:
                        SetTarget(null);
                        break;
                    case State.Stasis:
                        BuffComponent.AnimateSpellBuffs(false);
                        break;
                    case State.Unknown:
                        GameCore.Instance.BattleManager.CollisionHandler.RegisterGameObjectInLists(GetGameObjectBase(), false);
                        break;
                    case State.Prepare:
                        // Leaving Prepare fires the OnDeployOnce summon at the unit's own
                        // position, passing no options.
                        if (GetSummonCondition() == LogicSummonCondition.OnDeployOnce)
                        {
                            GameCore.Instance.BattleManager.LogicSummoner.SummonCharacter(GetSummonCardId(), 
                                GetSummonLevel(),GetPosition(), GetPlayerType(), GetSummonCount(), null, false);
                        }
                        break;
                    case State.Attack:
                        if (GetAttackType() == LogicAttackType.RangeFlowTriangle)
                        {
                            // Leaving Attack removes the extra range granted on entry.
                            AdditionalAttackRange = FixedPoint.Zero;
                        }
                        break;
                }
            }

            base.SetState(state);
        }

        /// <summary>
        /// Ignored for units without a MoveComponent and while already in Push, so a second impulse
        /// during a push is dropped.
        /// </summary>
        public void Push(FixedPointVector2 impulse)
        {
            if (MoveComponent != null)
            {
                if (GetState() != State.Push)
                {
                    MoveComponent.SetPushImpulse(impulse);
                    SetState(State.Push);
                }
            }
        }

        /// <summary>
        /// Units without a MoveComponent report zero impulse and zero interval.
        /// </summary>
        public FixedPoint GetCurrentPushImpulseValue()
        {
            return MoveComponent == null ? FixedPoint.Zero : MoveComponent.GetPushImpulse().GetLength();
        }

        public FixedPointVector2 GetCurrentPushImpulse()
        {
            return MoveComponent == null ? FixedPointVector2.Zero : MoveComponent.GetPushImpulse();
        }

        public int GetCurrentPushInterval()
        {
            return MoveComponent == null ? 0 : MoveComponent.GetPushInterval();
        }

        /// <summary>
        /// Outside previews the position is clamped to the map with the radius as margin, e.g.
        /// radius 0.5 and width 18 keep X within 0.5 to 17.5, and the upper Y limit uses height
        /// minus one.
        /// </summary>
        public override void SetPosition(FixedPointVector2 position, bool linearMoveTo = false, bool isPreview = false)
        {
            if (!isPreview)
            {
                var currentMoveComponent = MoveComponent;

                if (position.X < GetRadius())
                {
                    position.X = GetRadius();
                    // Hitting a side wall cancels only the horizontal part of a push; the vertical
                    // part continues.
                    if (currentMoveComponent != null) currentMoveComponent.DiscardHorizontalPush();
                }
                else
                {
                    var mapWidth = GameCore.Instance.BattleManager.BattleMapHandler.Width;
                    if (position.X > mapWidth - GetRadius())
                    {
                        position.X = mapWidth - GetRadius();
                        if (currentMoveComponent != null) currentMoveComponent.DiscardHorizontalPush();
                    }
                }

                if (position.Y < GetRadius())
                {
                    position.Y = GetRadius();
                    if (currentMoveComponent != null) currentMoveComponent.DiscardVerticalPush();
                }
                else
                {
                    var mapHeight = GameCore.Instance.BattleManager.BattleMapHandler.Height - FixedPoint.One;
                    if (position.Y > mapHeight - GetRadius())
                    {
                        position.Y = mapHeight - GetRadius();
                        if (currentMoveComponent != null) currentMoveComponent.DiscardVerticalPush();
                    }
                }
            }
            base.SetPosition(position, linearMoveTo, isPreview);
            // Previews skip both clamping and the collision update.
            if (!isPreview)
            {
                // Collision data is not updated while in Start or Death.
                if (GetState() != State.Start
                    && GetState() != State.Death)
                    GameCore.Instance.BattleManager.CollisionHandler.MoveGameObject(GetGameObjectBase());
            }
        }

        public bool IsMustBurn()
        {
            // Main buildings burn only when the battle flag is set, other buildings always burn,
            // and troops never do.
            return IsMainBuilding() && GameCore.Instance.BattleManager.MainBuildingsMustBurn || IsBuilding() && !IsMainBuilding();
        }

        public void BurnIfNeeded()
        {
            // Example: last burn at tick 200 means the next burn happens on a tick of 210 or
            // later.
            if (IsMustBurn() && GameCore.Instance.BattleManager.CurrentTick >= _lastBurnTick + BURN_INTERVAL)
            {
                HealthComponent.Burn(GetBurnValue());
                CheckHealth();
                // The timer restarts from the current tick, not from the scheduled tick, so a late
                // burn shifts the later ones.
                _lastBurnTick = GameCore.Instance.BattleManager.CurrentTick;
            }
        }

        private void SummonCharacter()
        {
            GameCore.Instance.BattleManager.LogicSummoner.SummonCharacter(GetSummonCardId(), GetSummonLevel(), GetSummonPosition(),
                GetPlayerType(), GetSummonCount(), GetSummonOptionsForProducedCharacters(), true);
        }

        /// <summary>
        /// Attack may only change when the combat component is not mid-attack.
        /// </summary>
        private bool CanChangeState()
        {
            return !CombatComponent.IsAttackRightNow();
        }

        /// <summary>
        /// Only stores the goal angle; UpdateRotation does the actual turning.
        /// </summary>
        public override void SetRotation(FixedPoint rotation)
        {
            _expectedRotation = FixedPoint.ConstrainAngle(rotation);
        }

        /// <summary>
        /// Turns by at most the rotate speed per tick, in the direction of the AngleDiff sign: from
        /// 0 toward 1 at speed 0.3 it goes 0.3, 0.6, 0.9, then snaps to 1 because the remaining 0.1
        /// fits in one step.
        /// </summary>
        private void UpdateRotation()
        {
            if(_currentRotation != _expectedRotation)
            {
                var angleDiff = FixedPoint.AngleDiff(_currentRotation,_expectedRotation);
                if (FixedPoint.Abs(angleDiff) > GetRotateSpeed())
                {
                    _currentRotation = FixedPoint.ConstrainAngle(_currentRotation + GetRotateSpeed() * angleDiff.Sign());
                }
                else
                {
                    _currentRotation = _expectedRotation;
                }
                _direction = FixedPointVector2.Identity.Rotate(_currentRotation);
                // The direction is refreshed and listeners are told only when the rotation
                // actually changes.
                _listener.RotationChanged(GetGameObjectBase());
            }
        }

        public FixedPoint GetHealth()
        {
            return HealthComponent.Health;
        }

        public FixedPoint GetShield()
        {
            return HealthComponent.Shield;
        }

        public FixedPoint GetMaxHealth()
        {
            return _data.Health;
        }

        public FixedPoint GetMaxShield()
        {
            return _data.Shield;
        }

        /// <summary>
        /// Integer percent, truncated, with negative health counted as zero: health 350 of 1000
        /// gives 35.
        /// </summary>
        public int GetHealthPercent()
        {
            int health = HealthComponent.Health.ToInt() >= 0 ? HealthComponent.Health.ToInt() : 0;
            return 100 * health / GetMaxHealth().ToInt();
        }

        public override FixedPoint GetRadius()
        {
            return _data.Radius;
        }

        public FixedPoint GetRadiusSquared()
        {
            return _data.Radius*_data.Radius;
        }

        public bool IsAlive()
        {
            // A unit counts as dead once its health component says so or once it has entered
            // Death.
            return HealthComponent.IsAlive() && !(GetState() == State.Death);
        }

        public void SetAlmostDead(bool isAlmostDead)
        {
            _isAlmostDead = isAlmostDead;
        }

        public bool IsAlmostDead()
        {
            return _isAlmostDead;
        }

        public LogicMoveType MoveType
        {
            get { return _data.MoveType; }
        }

        public FixedPoint GetWeight()
        {
            return _data.Weight;
        }

        public bool IsBuilding()
        {
            return _data.isBuilding;
        }

        public bool IsTroop()
        {
            return _data.isTroop;
        }

        public FixedPoint GetMoveSpeed()
        {
            // The buffed value; the Original getters return the raw data.
            return BuffComponent.ProcessMoveSpeed(_data.Speed);
        }

        public FixedPoint GetOriginalMoveSpeed()
        {
            return _data.Speed;
        }

        public FixedPoint GetSightRange(bool isSquared = false)
        {
            return isSquared ? _data.SightRange * _data.SightRange : _data.SightRange;
        }

        public FixedPoint GetMinAttackRange(bool isSquared = false)
        {
            return isSquared ? _data.MinAttackRange * _data.MinAttackRange : _data.MinAttackRange;
        }

        public FixedPoint GetMaxAttackRange(bool isSquared = false)
        {
            // Includes the extra range from the Attack state, which GetBulletMaxFlyRange leaves
            // out.
            var range = _data.MaxAttackRange + AdditionalAttackRange;
            return isSquared ? range * range : range;
        }

        public FixedPoint GetBulletMaxFlyRange()
        {
            return _data.MaxAttackRange;
        }

        public ushort GetAttackInterval()
        {
            return BuffComponent.ProcessAttackInterval(_data.AttackInterval);
        }

        public ushort GetOriginalAttackInterval()
        {
            return _data.AttackInterval;
        }

        public ushort GetOriginalShotDelayInterval()
        {
            return (ushort) _data.ShotDelayInterval;
        }

        /// <summary>
        /// The buff and debuff modifiers are multiplied and scale all three intervals: 0.5 turns an
        /// attack interval of 40 into 20, while 0.8 times 1.25 equals one and uses the raw data.
        /// </summary>
        public void GetAttackIntervals(out ushort aimInterval, out ushort attackInterval, out ushort shotDelayInterval)
        {
            FixedPoint modifierSpeedAttack = BuffComponent.GetActiveModifier(LogicBuffType.Buff_AttackSpeed)*
                                             BuffComponent.GetActiveModifier(LogicBuffType.Debuff_AttackSpeed);
            if (modifierSpeedAttack != FixedPoint.One)
            {
                aimInterval = (modifierSpeedAttack*_data.AimInterval).ToUShort();
                attackInterval = (modifierSpeedAttack*_data.AttackInterval).ToUShort();
                shotDelayInterval = (modifierSpeedAttack*_data.ShotDelayInterval).ToUShort();
            }
            else
            {
                aimInterval = (ushort) _data.AimInterval;
                attackInterval = _data.AttackInterval;
                shotDelayInterval = (ushort) _data.ShotDelayInterval;
            }
        }


        public FixedPoint GetAttackDamage()
        {
            return BuffComponent.ProcessOutgoingDamage(_data.AttackDamage);
        }

        public FixedPoint GetOriginalAttackDamage()
        {
            return _data.AttackDamage;
        }

        public FixedPoint GetBulletFlySpeed()
        {
            return _data.BulletFlySpeed;
        }

        public bool GetBulletFollowTarget()
        {
            return _data.BulletFollowTarget;
        }

        public FixedPoint GetBulletSplashRange()
        {
            return _data.BulletSplashRange;
        }

        public FixedPoint GetBulletSplashReduce()
        {
            return _data.BulletSplashReduce;
        }

        public LogicMoveType TargetMoveType
        {
            get { return _data.TargetMoveType; }
        }

        public bool CanAttackTroops()
        {
            return _data.CanAttackTroops;
        }

        public bool CanAttackBuildings()
        {
            return _data.CanAttackBuildings;
        }

        public bool IsSoaring()
        {
            // Any positive altitude counts as soaring.
            return _data.Altitude > FixedPoint.Zero;
        }

        public override FixedPoint GetAltitude()
        {
            return _data.Altitude;
        }

        public FixedPoint GetBurnValue()
        {
            // A main building loses a sixtieth of its max health per burn, so 6000 max health
            // burns 100 at a time; any other building burns max health times BurnPercentage.
            return IsMainBuilding() ? _data.Health/FixedPoint.Sixty : _data.Health*_data.BurnPercentage;
        }

        public bool IsMustAvoidObstactles
        {
            get { return _data.isMustAvoidObstacles; }
        }

        public FixedPoint GetJumpHeight()
        {
            return _data.JumpHeight;
        }

        public FixedPoint GetProjectileThinkness()
        {
            return _data.JumpHeight;
        }

        public FixedPoint GetRotateSpeed()
        {
            return _data.RotateSpeed;
        }

        public FixedPoint GetViewAngle()
        {
            return _data.ViewAngle;
        }

        public FixedPoint GetShieldRestoreValue()
        {
            return _data.ShieldRestoreValue;
        }

        public int GetShieldRestoreInterval()
        {
            return _data.ShieldRestoreInterval;
        }

        public FixedPointVector2 GetDirection()
        {
            return _direction;
        }

        public bool IsMainBuilding()
        {
            return _isMainBuilding;
        }

        public void SetMainBuilding()
        {
            _isMainBuilding = true;
        }

        public FixedPointVector2 GetLastTargetPosition()
        {
            return _lastTargetPosition;
        }

        public FixedPointVector2 GetCurrentOrLastTargetPosition()
        {
            // Uses the cached position once the target is lost, so aiming still has a point to
            // turn toward.
            return IsTargetLost() ? _lastTargetPosition : _target.GetPosition();
        }

        /// <summary>
        /// Null clears the target; assigning the same target again keeps the current path, and a
        /// new target resets it.
        /// </summary>
        public void SetTarget(LogicCharacter target)
        {
            if (target == null)
            {
                ClearTarget();
                return;
            }
            
            if (!IsSameTarget(target))
            {
                _target = target;
                _targetNumber = target.Number;
                _lastTargetPosition = _target.GetPosition();
                if (MoveComponent != null) MoveComponent.ResetPath();
            }
        }

        /// <summary>
        /// Compares the facing with the normalized direction to the current or cached target
        /// position against viewAngleCos.
        /// </summary>
        public bool InFrontOfTarget()
        {
            FixedPointVector2 directionToTarget = GetCurrentOrLastTargetPosition() - GetPosition();
            directionToTarget = directionToTarget.Normalize();
            return FixedPointVector2.Dot(directionToTarget, GetDirection()) >= viewAngleCos;
        }

        /// <summary>
        /// Requires a non-null target; CheckTarget calls it only after FindAndCheckTarget has
        /// checked GetTarget for null.
        /// </summary>
        public bool IsTargetAlive()
        {
            return GetTarget().IsAlive() && !GetTarget().IsAlmostDead() && GetTarget().Number == _targetNumber;
        }

        public bool IsTargetLost()
        {
            return !IsSameTarget(_target);
        }

        private bool IsSameTarget(LogicCharacter target)
        {
            // Matching Number rather than reference lets a reused object count as a different
            // target.
            return target != null && _targetNumber == target.Number;
        }

        public LogicCharacter GetTarget()
        {
            return _target;
        }

        public void ClearTarget()
        {
            _target = null;
            _targetNumber = UInt16.MaxValue;//NOTE: need to distinguish zero target and no target at all
            _lastTargetPosition = FixedPointVector2.Zero;
        }

        /// <summary>
        /// Uses the cached position when the target is lost.
        /// </summary>
        public FixedPointVector2 GetNormalizedDirectionToTarget()
        {
            return (GetCurrentOrLastTargetPosition() - GetPosition()).Normalize();
        }

        public override string ToString()
        {
            return "[LogicCharacter] Card: " + CardId + " | Position: " + GetPosition() + " | Radius: " + GetRadius();
        }
    }
}
