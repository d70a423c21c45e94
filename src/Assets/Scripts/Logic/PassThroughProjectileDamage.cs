/*
 * Moves a straight projectile one fixed step per tick along the shooter's direction to its target.
 * It damages each opponent that the swept segment touches, at most once per flight. The flight
 * ends once a step reaches the maximum range, measured from the launch point. Damage is applied
 * directly, with no splash, push, buff or summon.
 */
using System.Collections.Generic;
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class PassThroughProjectileDamage : LogicDamage
    {
        private FixedPoint _range;
        private FixedPoint _rangeSquared;
        private FixedPoint _bulletSpeed;
        private FixedPoint _bulletThinknessDiv2;
        private FixedPointVector2 _normalizedDirection;
        private FixedPointVector2 _initialPosition;

        private HashSet<LogicCharacter> _damagedCharacters = new HashSet<LogicCharacter>();

        public PassThroughProjectileDamage() : base(LogicAttackType.PassThroughProjectile) { }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            base.Reset(shooter, target, targetPosition);

            _range = _attacker.GetBulletMaxFlyRange();
            // Compared against squared lengths in Tick, which avoids a square root.
            _rangeSquared = _range * _range;
            _bulletSpeed = _attacker.GetBulletFlySpeed();
            // Half the thickness, used as the segment's half-width in the collision query.
            _bulletThinknessDiv2 = _attacker.GetProjectileThinkness() / 2;
            _normalizedDirection = _attacker.GetNormalizedDirectionToTarget();
            // The point at full range beyond the shooter's edge along the fixed direction.
            _targetPosition = _attacker.GetPosition() + _normalizedDirection * _attacker.GetRadius() + _normalizedDirection * _range;
            _initialPosition = _position;

            // The set outlives pooling, so the previous flight's hits are cleared.
            _damagedCharacters.Clear();
        }

        public override void Tick()
        {
            // One step along the fixed direction. The target is not followed.
            FixedPointVector2 targetPosition = _position + _normalizedDirection * _bulletSpeed;
            HashSet<LogicCharacter> charactersOnWay = GameCore.Instance.BattleManager.CollisionHandler.GetObjectsInLineSegment(_position, targetPosition, _bulletThinknessDiv2, LogicPlayer.GetOpponentPlayerType(_playerType), _targetMoveType);

            foreach (LogicCharacter characterOnWay in charactersOnWay)
            {
                if (!_damagedCharacters.Contains(characterOnWay))
                {
                    _damagedCharacters.Add(characterOnWay);
                    characterOnWay.ReceiveDamage(_damage);
                }
            }

            // The step is checked for hits before this test, so the last segment may extend past
            // the range. Example: with speed 2 and range 5, segments 0–2, 2–4 and 4–6 are checked,
            // and then the flight ends.
            if ((targetPosition - _initialPosition).GetLengthSquared() >= _rangeSquared)
            {
                PutToDeath();
            }
            else
            {
                _position = targetPosition;
            }
        }
    }
}
