/*
 * Flies a projectile from the character's edge toward its target, optionally tracking a moving
 * target, and applies the damage on arrival. Reset fixes an aim point one step past the target.
 * Each Tick moves one step toward that point, and once within a step it snaps to the target
 * position, runs DoDamage and, if configured, summons at the impact point. At launch the target
 * may be marked almost dead, and DoDamage removes that mark if the target survived.
 */
using UnityEngine;
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class RangeProjectileDamage : LogicDamage
    {
        private FixedPoint _bulletSpeed;
        private FixedPoint _bulletSpeedSquared;
        private FixedPointVector2 _thresholdTargetPosition;

        public RangeProjectileDamage() : base(LogicAttackType.RangeProjectile) { }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            // This check runs before base.Reset, because base.Reset would clear the death flag set
            // here.
            if (!shooter.IsCharacter())
            {
                Debug.LogError("This attack type is for characters only: " + AttackType + ". CardId: " + shooter.GetCardId());
                PutToDeath();
                return;
            }

            base.Reset(shooter, target, targetPosition);
            
            _bulletSpeed = _attacker.GetBulletFlySpeed();
            _bulletSpeedSquared = _bulletSpeed * _bulletSpeed;
            // The aim point stays fixed even while following. Tracking only changes
            // _targetPosition, which the projectile snaps to on arrival.
            _thresholdTargetPosition = _targetPosition + (_targetPosition - _position).Normalize() * _bulletSpeed; // Target one more step in the same direction

            // Runs at launch, so the target can be marked almost dead while the projectile is in
            // flight.
            CheckThisDamageWillKillTarget();
        }

        public override void Tick()
        {
            if (_isFollowTarget)
            {
                FollowTarget();
            }

            // A lost target stops tracking. Without splash or an explode summon the projectile is
            // flagged dead, but PutToDeath only sets a flag, so the step below still runs this
            // tick.
            if (_isTargetLost)
            {
                _isFollowTarget = false;

                if (_summonCondition != LogicSummonCondition.OnProjectileExplode && _splashRange <= FixedPoint.Zero)
                {
                    PutToDeath();
                }
            }

            FixedPointVector2 directionVector = _thresholdTargetPosition - _position;
            _position += directionVector.Normalize() * _bulletSpeed;

            // Arrival is judged by the distance measured before this step. Example: from (0,0)
            // toward target (10,0) at speed 3, the aim point is (13,0). Remaining distances of 13,
            // 10, 7 and 4 move the projectile to 12, and at 1 it snaps to (10,0) and hits.
            if (directionVector.GetLengthSquared() <= _bulletSpeedSquared)
            {
                _position = _targetPosition;
                DoDamage();

                if (_summonCondition == LogicSummonCondition.OnProjectileExplode)
                {
                    switch (_summonCardId)
                    {
                        case CardIdEnum.Troop_55_Cannonball_HIDDEN:

                            // Created on first use and kept across pooling; base.Reset resets it
                            // at each launch.
                            if (_summonOptions == null)
                            {
                                _summonOptions = new SummonOptions();
                            }

                            _summonOptions.UseDeployJump = true;
                            _summonOptions.DeployJumpAltitude = _targetAltitude.ToFloat();
                            // A zero or negative speed gives a zero duration.
                            _summonOptions.DeployJumpDurationInSeconds = _bulletSpeed <= 0 ? 0f : (_targetAltitude / _bulletSpeed).ToFloat() / 10f;
                            _summonOptions.DeployJumpTrajectory = LorbeRen.JumpFXTrajectoryTypes.FallFromAltitudeToGround;

                            break;
                    }

                    // The summon appears at the impact point, using the level and count taken at
                    // launch.
                    GameCore.Instance.BattleManager.LogicSummoner.SummonCharacter(_summonCardId, _summonLevel, _position, _playerType, _summonCount, _summonOptions, false);
                }

                PutToDeath();
            }
        }
    }
}
