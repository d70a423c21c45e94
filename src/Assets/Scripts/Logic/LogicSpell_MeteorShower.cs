/*
 * Runs a timed meteor spell that spreads its total area damage over an impact window. On the first
 * tick it works out a fly time from the distance to a spawner position and the move speed. Meteors
 * are then spawned in proportion over the first interval ticks, each as an animator event. Damage
 * starts once the fly time has passed and is paid in periods, with the remainder on the last
 * explosion tick. After a fade period the spell switches to Death; if the fly time is one tick or
 * less, all damage lands at once.
 */
using System;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.Logic {
    public class LogicSpell_MeteorShower : LogicSpell {
        private static readonly int _totalMeteors = 10;
        private static readonly int _fadeDuration = 20;
        private static readonly int _periodDuration = 2;

        private static readonly FixedPointVector3 startOffset = new FixedPointVector3((FixedPoint)15, (FixedPoint)20, (FixedPoint)20);
        private static readonly FixedPoint centerX = (FixedPoint)18f / (FixedPoint)2;

        private FixedPoint _totalDamage;
        private FixedPoint _radius;
        private FixedPoint _flySpeed;
        private int _impactInterval;

        private int _spawnEndTick;
        private int _explosionStartTick;
        private int _explosionEndTick;
        private int _flyTime;
        private int _lifetime;
        private int _spawnedMeteors;

        private FixedPoint _damagePerPeriod;
        private FixedPoint _usedDamage;

        private FixedPointVector3 _targetPosition;
        private FixedPointVector3 _spawnerPosition;
        private FixedPointVector3 _spawnPointOffset;
        private LogicPlayerType _playerType;
        private AnimatorData_Spell_MeteorShower_SpawnMeteor _animatorData_SpawnMeteor;

        public LogicSpell_MeteorShower(LogicGameObjectData data) : base(data) {
            _totalDamage = GetAoeDamage();
            _radius = GetAoeRadius();
            _flySpeed = GetMoveSpeed();
            _impactInterval = GetAoeImpactInterval();
        }

        public override void Tick() {
            // Init must run before the lifetime check, because _lifetime is still 0 on the first
            // tick.
            if (_localTick == 0) {
                Init();
            }

            // A lifetime of -1, set by Init or Stop, makes this true on the current tick.
            if (_localTick >= _lifetime) {
                Stop();

                return;
            }

            if (_localTick < _spawnEndTick) {
                float spawnCount = 0;

                if (_localTick == _spawnEndTick - 1) {
                    spawnCount = _totalMeteors;
                }
                else {
                    // Spawning catches up to a linear schedule. With 10 meteors and an interval of
                    // 20, tick 0 allows 0, tick 1 allows 1 and tick 3 allows 2, and the last spawn
                    // tick forces all 10.
                    spawnCount = (int) ((float) _totalMeteors * (_localTick + 1) / _impactInterval);
                }

                spawnCount -= _spawnedMeteors;

                for (int i = 0; i < spawnCount; i++) {
                    // One random offset, within the radius less 0.5, shifts both the spawn point
                    // and the target, so each meteor's path is moved in parallel.
                    Vector2 spawnOffset = UnityEngine.Random.insideUnitCircle * (_radius - FixedPoint.Float05).ToFloat();

                    _animatorData_SpawnMeteor.Action = AnimatorActions.Spell_MeteorShower_SpawnMeteor;
                    _animatorData_SpawnMeteor.SpawnPointOffset = (Vector3)_spawnPointOffset + (Vector3)spawnOffset;
                    _animatorData_SpawnMeteor.TargetPosition = (Vector3)_targetPosition + (Vector3)spawnOffset;
                    _animatorData_SpawnMeteor.FlyTime = _flyTime;

                    DataMarshal.SetAnimatorData(_animatorData_SpawnMeteor);

                    _listener.AnimatorActionCallback(GetGameObjectBase());

                    _spawnedMeteors++;
                }
            }

            if (_localTick >= _explosionStartTick && _localTick < _explosionEndTick) {
                int explosionTick = _localTick - _explosionStartTick;
                FixedPoint damage = (FixedPoint) 0;

                // Example: a total of 105 with an interval of 20 gives 10 per period. The even
                // explosion ticks 0 to 18 pay 100, and the final tick pays the remaining 5; a zero
                // remainder is skipped.
                if (_localTick == _explosionEndTick - 1) {
                    damage = _totalDamage - _usedDamage;
                }
                else if (explosionTick % _periodDuration == 0) {
                    damage = _damagePerPeriod;
                }

                if (damage > (FixedPoint) 0) {
                    ApplyDamageToAOE(damage);
                }
            }

            _localTick++;
        }

        private void Init() {
            _targetPosition = (FixedPointVector3)GetPosition();
            _playerType = GetPlayerType();

            FixedPointVector3 realStartPosition = Helper.GetLogicalPositionForPlayer(_targetPosition, _playerType);

            FixedPoint x = centerX + startOffset.X;
            // The spawner's y depends on whether the battle's local player owns the spell.
            FixedPoint y = GameCore.Instance.BattleManager.PlayerType == _playerType ? startOffset.Y : (FixedPoint)32f - startOffset.Y;
            _spawnerPosition = Helper.GetLogicalPositionForPlayer(new FixedPointVector3(x, y, startOffset.Z), _playerType);
            _spawnPointOffset = _spawnerPosition - _targetPosition;

            FixedPointVector3 realEndPosition = new FixedPointVector3(centerX + startOffset.X, startOffset.Y, startOffset.Z);

            // Distance divided by speed, truncated to whole ticks by ToInt.
            _flyTime = ((realEndPosition - realStartPosition).Magnitude / _flySpeed).ToInt();

            if (_flyTime <= 1) {
                ApplyDamageToAOE(_totalDamage);
                _lifetime = -1;

                return;
            }

            _spawnEndTick = _impactInterval;
            _explosionStartTick = _flyTime;
            _explosionEndTick = _explosionStartTick + _impactInterval;

            _lifetime = _explosionEndTick + _fadeDuration;

            // Flooring keeps the period payments whole, so the last explosion tick absorbs the
            // rounding loss.
            _damagePerPeriod = _totalDamage * (FixedPoint) _periodDuration / (FixedPoint) _impactInterval;
            _damagePerPeriod = (FixedPoint) _damagePerPeriod.Floor();
            _usedDamage = (FixedPoint) 0;

            _spawnedMeteors = 0;

            _listener.ProcessAnimatorAction(AnimatorActions.Pause_ON, GetGameObjectBase());
        }

        private void ApplyDamageToAOE(FixedPoint damage) {
            // The amount is stored on the data before DoDamage is called, and it is added to
            // _usedDamage so the final tick can pay the remainder.
            _data.CustomAoeDamage = damage;
            _usedDamage += damage;

            GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
        }

        private void Stop() {
            SetState(State.Death);

            _lifetime = -1;
        }
    }
}
