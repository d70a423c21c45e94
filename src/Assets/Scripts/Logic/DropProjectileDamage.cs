/*
 * Drops a projectile from the shooter's altitude and deals damage once it lands. Reset records the
 * start tick and the altitude, and picks a fixed drop time from the bullet fly speed. With no
 * usable speed, Tick instead waits until a fall under constant gravity covers the altitude. Either
 * way Tick deals damage once and then retires the projectile.
 */
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public sealed class DropProjectileDamage : LogicDamage
    {
        /// <summary>
        /// Gravity in distance per tick squared, used only when no fixed drop time is set.
        /// </summary>
        private static readonly FixedPoint _g = FixedPoint.Float05;

        private int _startTick;
        private FixedPoint _shooterAltitude;
        private int _dropInterval;

        public DropProjectileDamage()
            : base(LogicAttackType.DropProjectile)
        {
        }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            base.Reset(shooter, target, targetPosition);
            _position = shooter.GetPosition();
            _startTick = GameCore.Instance.BattleManager.CurrentTick;
            _shooterAltitude = _shooter.GetAltitude();
            FixedPoint flySpeed = _attacker.GetBulletFlySpeed();
            // Example: an altitude of 6 and a speed of 2 give a 3-tick drop. A quotient that
            // converts to zero also selects the gravity branch in Tick.
            if (flySpeed > FixedPoint.Zero)
            {
                _dropInterval = (_shooterAltitude / flySpeed).ToInt();
            }
            else
            {
                _dropInterval = 0;
            }
        }

        public override void Tick()
        {
            if (_dropInterval > 0)
            {
                int currentTick = GameCore.Instance.BattleManager.CurrentTick;
                if (_startTick + _dropInterval <= currentTick)
                {
                    DoDamage();
                    PutToDeath();
                }
            }
            else
            {
                int numTicksPassed = (GameCore.Instance.BattleManager.CurrentTick - _startTick);
                // Distance fallen after t ticks is t² × 0.5 / 2. Example: an altitude of 4 lands
                // at tick 4, since 16 × 0.5 / 2 = 4.
                if (numTicksPassed * numTicksPassed * _g / FixedPoint.Two >= _shooterAltitude)
                {
                    DoDamage();
                    PutToDeath();
                }
            }
        }
    }
}
