/*
 * Drives a character's attack cycle each tick. It checks buffs, moves the parent between Aim,
 * Attack and Idle, tells the listener when attacks start and end, and asks the damage manager to
 * deal damage. Charged lightning attacks fill a charge each tick and fire once it reaches a
 * threshold, flow attacks deal damage as each cycle starts, and other types deal damage a shot
 * delay after the cycle starts. Activate must run before Tick to load the charge values, and
 * TargetCaptured stamps the tick from which the first attack is timed.
 */
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic.Component
{
    public class CombatComponent : LogicComponent
    {
        private LogicCharacter _parent;
        /// <summary>
        /// Tick of the last target capture; Aim turns into Attack only once the attack interval has
        /// passed since it.
        /// </summary>
        private ushort _targetCaptureTick;
        private ushort _attackStartTick;
        private ushort _shootTick;
        /// <summary>
        /// Set when a traditional attack starts and cleared when its shot fires, so each cycle
        /// deals damage once.
        /// </summary>
        private bool _needToShoot;
        private FixedPoint _maxAttackDamage;
        private FixedPoint _minAttackDamage;
        private FixedPoint _currentCharge;
        private FixedPoint _chargePerTick;

        public CombatComponent(LogicGameObject parent)
            : base(Kind.Combat, parent)
        {
            _parent = (LogicCharacter) parent;
        }

        /// <summary>
        /// Reports the charge as a fraction of the maximum. Example: a charge of 3 out of a maximum
        /// of 12 sends 0.25.
        /// </summary>
        private void UpdateCurrentCharge(FixedPoint value)
        {
            _currentCharge = value;
            _parent.GetListener().ChargeChanged(_parent.GetGameObjectBase(), _currentCharge / _maxAttackDamage);
        }

        /// <summary>
        /// The checks run in order: disabling buffs, the one-tick exit after a freeze, the attack
        /// type branches, then rotation and the end-of-attack notice.
        /// </summary>
        public override void Tick()
        {
            // A frozen character keeps its Aim or Attack state but loses its target; any other
            // disabling buff also sends it to Idle.
            if (_parent.BuffComponent.IsAttackDisabledByBuff())
            {
                if (_parent.GetState() == LogicGameObject.State.Aim ||
                    _parent.GetState() == LogicGameObject.State.Attack)
                {
                    if (!_parent.BuffComponent.IsFreezed())
                    {
                        _parent.SetState(LogicGameObject.State.Idle);
                    }

                    if (_parent.GetTarget() != null)
                    {
                        _parent.SetTarget(null);
                    }
                }

                return;
            }

            // On the tick a freeze ends, a character still in Aim or Attack drops to Idle and has
            // to aim again instead of resuming.
            if (_parent.BuffComponent.IsFreezeJustFinished() &&
                (_parent.GetState() == LogicGameObject.State.Aim ||
                 _parent.GetState() == LogicGameObject.State.Attack))
            {
                _parent.SetState(LogicGameObject.State.Idle);
                return;
            }

            // Charged type uses no interval timing. Charge grows by the per-tick amount until it
            // reaches the maximum, and a shot fires as soon as the charge reaches the minimum,
            // which resets it to zero. Example: a minimum of 6 with 2 per tick fires every third
            // tick.
            if (_parent.GetAttackType() == LogicAttackType.LightingWithCharge)
            {
                if (_currentCharge < _maxAttackDamage)
                {
                    UpdateCurrentCharge(_currentCharge + _chargePerTick);
                }

                if (_parent.GetState() == LogicGameObject.State.Aim)
                {
                    _parent.SetState(LogicGameObject.State.Attack);
                }

                if (_parent.GetState() == LogicGameObject.State.Attack && _currentCharge >= _minAttackDamage)
                {
                    UpdateCurrentCharge(FixedPoint.Zero);
                    _parent.GetListener().StartAttack(_parent.GetGameObjectBase());
                    // A lost target is still hit at its last known position.
                    if (_parent.IsTargetLost())
                    {
                        GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent,
                            _parent.GetLastTargetPosition());
                    }
                    else
                    {
                        GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent, _parent.GetTarget());
                    }
                }

                return;
            }

            // ticksBeforeShot, not attackInterval, is passed below as the length of each attack
            // cycle; attackInterval only delays the first attack after capture.
            _parent.GetAttackIntervals(out ushort attackInterval, out ushort ticksBeforeShot,
                out ushort shotDelayInterval);
            var currentTick = GameCore.Instance.BattleManager.CurrentTick;
            // Example: a capture at tick 100 with an interval of 30 allows Attack from tick 130,
            // and only while the parent faces the target.
            if (_parent.GetState() == LogicGameObject.State.Aim &&
                _targetCaptureTick + attackInterval <= currentTick
                && _parent.InFrontOfTarget())
            {
                _parent.SetState(LogicGameObject.State.Attack);
                _needToShoot = false;
            }

            if (_parent.GetState() == LogicGameObject.State.Attack)
            {
                // Scales the animation by the original interval over the current cycle length, so
                // a buffed, shorter cycle plays faster. Example: an original 20 over a cycle of 10
                // plays at double speed.
                _parent.GetListener().SetTimeScale(_parent.GetGameObjectBase(),
                    _parent.GetOriginalAttackInterval() / (float) ticksBeforeShot);
                // For bullets that don't follow the target, the listener gets the target's
                // position from cycle start through the end of the shot delay.
                if (!_parent.GetBulletFollowTarget() && currentTick >= _attackStartTick &&
                    currentTick <= _attackStartTick + shotDelayInterval && !_parent.IsTargetLost())
                {
                    _parent.GetListener()
                        .SetStaticAttackTarget(_parent.GetGameObjectBase(), _parent.GetTarget().GetPosition());
                }

                switch (_parent.GetAttackType())
                {
                    case LogicAttackType.RangeFlowTriangle:
                        ProcessFlowAttackType(ticksBeforeShot, currentTick);
                        break;

                    default:
                        ProcessTraditionalAttackType(ticksBeforeShot, currentTick, shotDelayInterval);
                        break;
                }
            }

            // The parent turns to the target again only when the target moves, is pushed, or a
            // freeze has just ended.
            if ((_parent.GetState() == LogicGameObject.State.Aim ||
                 _parent.GetState() == LogicGameObject.State.Attack) &&
                (_parent.GetTarget().GetState() == LogicGameObject.State.Move ||
                 _parent.GetTarget().GetState() == LogicGameObject.State.Push ||
                 _parent.BuffComponent.IsFreezeJustFinished()))
            {
                RotateToTarget();
            }

            // This is an exact match, so the end notice fires only on the tick the cycle length
            // elapses.
            if (_attackStartTick + ticksBeforeShot == currentTick)
            {
                _parent.GetListener().EndAttack(_parent.GetGameObjectBase());
            }
        }

        /// <summary>
        /// Does nothing while frozen; otherwise faces the current or last target position using
        /// atan2 of the offset.
        /// </summary>
        public void RotateToTarget()
        {
            if (_parent.BuffComponent.IsFreezed())
            {
                return;
            }

            var currentOrLastTargetPosition = _parent.GetCurrentOrLastTargetPosition();
            var position = _parent.GetPosition();
            var toTarget = currentOrLastTargetPosition - position;
            _parent.SetRotation(FixedPoint.Atan2(toTarget.Y, toTarget.X));
        }

        /// <summary>
        /// The charge threshold and the per-tick gain are read from the parent's bullet fly speed
        /// and jump height getters.
        /// </summary>
        public override void Activate()
        {
            _attackStartTick = 0;
            _shootTick = 0;
            _needToShoot = false;
            _targetCaptureTick = 0;
            _currentCharge = FixedPoint.Zero;
            _maxAttackDamage = _parent.GetOriginalAttackDamage();
            _minAttackDamage = _parent.GetBulletFlySpeed();
            _chargePerTick = _parent.GetJumpHeight();
        }

        public void TargetCaptured()
        {
            _targetCaptureTick = GameCore.Instance.BattleManager.CurrentTick;
        }

        /// <summary>
        /// Deals damage at the very start of each cycle, with no shot delay.
        /// </summary>
        private void ProcessFlowAttackType(ushort attackInterval, ushort tick)
        {
            if (_attackStartTick + attackInterval <= tick)
            {
                _attackStartTick = tick;
                _parent.GetListener().StartAttack(_parent.GetGameObjectBase());
                if (_parent.IsTargetLost())
                {
                    GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent, _parent.GetLastTargetPosition());
                }
                else
                {
                    GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent, _parent.GetTarget());
                }
            }
        }

        /// <summary>
        /// A new cycle starts once the previous one has lasted attackInterval ticks, and damage
        /// follows shotDelayInterval ticks after that start. Example: a start at tick 100 with a
        /// delay of 8 hits at tick 108.
        /// </summary>
        private void ProcessTraditionalAttackType(ushort attackInterval, ushort tick, ushort shotDelayInterval)
        {
            if (_attackStartTick + attackInterval <= tick)
            {
                _attackStartTick = tick;
                _needToShoot = true;
                _parent.GetListener().StartAttack(_parent.GetGameObjectBase());
            }

            if (_needToShoot)
            {
                _shootTick = (ushort) (_attackStartTick + shotDelayInterval);
                if (_shootTick <= tick)
                {
                    _needToShoot = false;
                    _parent.GetListener().DischargeAttack(_parent.GetGameObjectBase());
                    if (_parent.IsTargetLost())
                    {
                        GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent,
                            _parent.GetLastTargetPosition());
                    }
                    else
                    {
                        GameCore.Instance.BattleManager.DamageManager.DoDamage(_parent, _parent.GetTarget());
                    }
                }
            }
        }

        /// <summary>
        /// True for GetAttackInterval ticks after the latest attack start.
        /// </summary>
        public bool IsAttackRightNow()
        {
            return _attackStartTick + _parent.GetAttackInterval() > GameCore.Instance.BattleManager.CurrentTick;
        }
    }
}
