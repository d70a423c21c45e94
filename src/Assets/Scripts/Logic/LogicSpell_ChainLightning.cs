/*
 * Runs a chain lightning spell tick by tick. After the aim interval it deals area damage at its
 * own position. It then repeatedly jumps to the closest unused enemy near the last target and
 * deals that target aux damage two ticks later. The number of jumps comes from AoeImpactInterval
 * and the search radius from SightRange. GetCurrentTargetPosition follows the current target every
 * tick, so the next search and the visual zap origin start from it. The spell dies when its
 * lifetime ends or when a search finds no target.
 */
using Mathfp;
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.Logic.Data;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class LogicSpell_ChainLightning : LogicSpell
    {
        /// <summary>
        /// Height, and duration in seconds, passed to PlayJumpFX for troops hit by a chain.
        /// </summary>
        private static float _jumpHeight = 2f;
        private static float _jumpDuration_seconds = 0.5f;

        private int _attackTime; //!< when explosion animation start and possible damage dealt
        private FixedPoint _searchRadius;
        private LogicMoveType _searchMoveType;
        private int _totalLightnings; //!< number of chain lightning

        private static int _firstSearchDelay_ticks = 2;
        private static int _chainLifetime_ticks = 5; //!< single electricity discharge lifetime
        private static int _chainDamageDelay_ticks = 2;
        private static int _fadeDuration_ticks = 0; //!< finishing animation duration

        /// <summary>
        /// Numbers of characters already struck; FindCloseTarget skips any Number in this list.
        /// </summary>
        private List<ushort> _usedTargets = new List<ushort>(16);
        private int _nextSearchTick;
        private int _chainDamageTick;
        private int _lifetime;
        private int _usedLightnings; //!< total chain lightnings happened
        
        private LogicCharacter _target;
        private FixedPointVector2 _targetPosition;
        /// <summary>
        /// Number the target had when it was picked. 0 means tracking has stopped.
        /// </summary>
        private uint _targetNumber;
        /// <summary>
        /// Visual origin of the next zap: the spell position at first, and later the impact point
        /// of the last tracked target.
        /// </summary>
        private Vector3 _spawnPosition;
        private LogicPlayerType _playerType;
        private bool _canImpactTroops;
        private bool _canImpactBuildings;

        private static AnimatorData_GetObjectImpactPointPosition _animatorData_GetObjectImpactPointPosition;

        public LogicSpell_ChainLightning(LogicGameObjectData data) : base(data)
        {
        }

        public override void Tick()
        {
            // Also runs again after SetData, because SetData resets _localTick to 0.
            if (_localTick == 0) {
                Init();
            }

            // no more chaining and fading finished
            if (_localTick >= _lifetime)
            {
                SetState(LogicGameObject.State.Death);
                return;
            }

            // initial damage
            if (_localTick == _attackTime)
            {
                GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
            }

            // search next chain target while the chain queue is open
            if (_localTick == _nextSearchTick && _usedLightnings < _totalLightnings)
            {
                _nextSearchTick += _chainLifetime_ticks;
                _usedLightnings += 1;

                // Refreshes the positions from the current target so the search is centred on its
                // latest location.
                GetCurrentTargetPosition();

                _target = FindCloseTarget(_targetPosition, _searchRadius, Helper.GetOpponentPlayerType(_playerType));
                if (_target == null)
                {
                    SetState(LogicGameObject.State.Death);
                    return;
                }

                _usedTargets.Add(_target.Number);

                // Animator order: stop the current animation, move the origin to _spawnPosition,
                // aim at the new target, then play the zap.
                _listener.ProcessAnimatorAction(AnimatorActions.Stop, GetGameObjectBase());

                _listener.SetLogicalPosition(GetGameObjectBase(), _spawnPosition);
                _listener.SetAttackTarget(GetGameObjectBase(), _target.GetGameObjectBase());
                _listener.ProcessAnimatorAction(AnimatorActions.Play_ZAP, GetGameObjectBase());

                _targetNumber = _target.Number;

                // Damage lands two ticks after the pick. Because the delay is shorter than the
                // five-tick gap between searches, at most one chain hit is pending at a time.
                _chainDamageTick = _localTick + _chainDamageDelay_ticks;
            }

            // chain damage
            if (_localTick == _chainDamageTick)
            {
                // Set to -1 so this branch cannot match again until the next pick sets a new tick.
                _chainDamageTick = -1;
                // to avoid killing of dead
                if (_target.IsAlive() && _target.Number == _targetNumber)
                {
                    // one shot dead simulator
                    _data.AttackType = LogicAttackType.Melee;
                    _data.AoeRadius = FixedPoint.Zero;
                    _data.AoeDamage = GetAuxDamage();

                    GameCore.Instance.BattleManager.DamageManager.DoDamage(this, _target);

                    // Only troops that are not already mid-jump get the jump effect.
                    if(_target.IsTroop() && !_target.GetGameObjectBase().Animator.isJumpFXInProgress) {
                        _target.GetGameObjectBase().Animator.PlayJumpFX(_jumpHeight, _jumpDuration_seconds , LorbeRen.JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack);
                    }
                }
            }

            // track chain target while it alive
            GetCurrentTargetPosition();

            _localTick++;
        }

        private void Init()
        {
            _attackTime = GetAimInterval();
            _searchRadius = GetSightRange();
            _searchMoveType = GetTargetMoveType();
            // AoeImpactInterval is used here as the jump count, not as a time.
            _totalLightnings = GetAoeImpactInterval();
            _canImpactTroops = CanImpactTroops();
            _canImpactBuildings = CanImpactBuildings();

            _targetPosition = GetPosition();
            _playerType = GetPlayerType();
            _spawnPosition = (Vector3) _targetPosition;

            _nextSearchTick = _attackTime + _firstSearchDelay_ticks;
            _chainDamageTick = -1;
            // Example: AimInterval 10 with 3 jumps gives the area hit at tick 10, searches at 12,
            // 17 and 22, and death at tick 27, since the fade duration is 0.
            _lifetime = _nextSearchTick + _chainLifetime_ticks * _totalLightnings + _fadeDuration_ticks;

            _usedLightnings = 0;
            _usedTargets.Clear();

            _listener.ProcessAnimatorAction(AnimatorActions.PlayAttackOnce, GetGameObjectBase());
            
            _target = null;
        }

        private void GetCurrentTargetPosition()
        {
            if (_target == null || _targetNumber == 0) {
                return;
            }

            // target was destroyed before 
            if (_target.Number == 0)
            {
                _targetNumber = 0;
                _spawnPosition = GetObjectImpactPointPosition(_target);
                // no attempt to detect new target happen
                // last _spawnPosition will be position of target death
            }
            // target was destroyed and then space for new target appear
            else if (_targetNumber != _target.Number) {
                _targetNumber = 0;
            }
            else {
                // target is alive or dying in animation
                if (_target.IsAlive())
                {
                    _targetPosition = _target.GetPosition();
                }

                _spawnPosition = GetObjectImpactPointPosition(_target);
            }
        }

        private Vector3 GetObjectImpactPointPosition(LogicCharacter obj)
        {
            // Uses a static scratch field that every instance shares, and returns its Position.
            _animatorData_GetObjectImpactPointPosition.Position = LorbeRen.AATools.GetObjectImpactPointPosition(obj.GetGameObjectBase().Animator);
            return _animatorData_GetObjectImpactPointPosition.Position;
        }

        /// <summary>
        /// Searches the opponent's characters in range, filters them by troop or building
        /// permission, move type and previous use, and returns the nearest one by edge distance, or
        /// null.
        /// </summary>
        private LogicCharacter FindCloseTarget(FixedPointVector2 center, FixedPoint radius, LogicPlayerType playerType)
        {
            HashSet<LogicCharacter> hashSet = GameCore.Instance.BattleManager.CollisionHandler.GetObjectsInRange(center, radius, playerType);
            LogicCharacter result = null;
            // Candidates with an edge distance of 999 or more are never chosen.
            FixedPoint minimumDistance = (FixedPoint)999;

            foreach (LogicCharacter potential in hashSet)
            {
                if (potential.IsTroop() && !_canImpactTroops)
                {
                    continue;
                }

                if (potential.IsBuilding() && !_canImpactBuildings)
                {
                    continue;
                }

                // Kept only if the candidate's move type shares at least one flag with the spell's
                // TargetMoveType.
                if ((potential.MoveType & _searchMoveType) == 0)
                {
                    continue;
                }

                if (_usedTargets.Contains(potential.Number))
                {
                    continue;
                }

                // Edge distance is the centre distance minus the candidate's radius; for example,
                // 4 away with radius 1 gives 3. A candidate at or under FixedPoint.Float05 is
                // taken at once, so among close candidates the HashSet enumeration order decides.
                FixedPoint distance = FixedPointVector2.Distance(center, potential.GetPosition()) - potential.GetRadius();
                if (distance <= FixedPoint.Float05)
                {
                    result = potential;
                    break;
                }
                else if (distance < minimumDistance)
                {
                    result = potential;
                    minimumDistance = distance;
                }
            }

            return result;
        }
    }
}
