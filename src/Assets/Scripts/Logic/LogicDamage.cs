/*
 * Base class for every in-flight attack. Reset copies the shooter's attack, summon and buff
 * settings into fields, using a spell branch or a character branch depending on IsSpell. Each
 * subclass's Tick then moves or applies the attack until it calls PutToDeath. DoDamage hits the
 * single target, or, when a splash range is set, hands off to DoAoeImpact. DoAoeImpact queries
 * enemies and allies in range and passes each one to ImpactCharacterInAoe, which filters, applies
 * buffs, scales damage by distance and pushes. The manager pools instances, so Reset must assign
 * every per-attack field.
 */
using System.Collections.Generic;
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public abstract class LogicDamage
    {
        /// <summary>
        /// Fixed per subclass. The manager uses it to choose the pool a finished instance returns
        /// to.
        /// </summary>
        public readonly LogicAttackType AttackType;
        protected LogicGameObject _shooter;
        protected LogicCharacter _attacker;
        protected LogicSpell _spell;
        protected bool _isSpell;
        protected LogicCharacter _target;
        protected FixedPointVector2 _position;
        protected FixedPointVector2 _targetPosition;
        protected FixedPoint _targetAltitude;
        protected bool _isFollowTarget;
        protected bool _isTargetLost;
        private bool _isDead;
        protected LogicPlayerType _playerType;
        protected LogicMoveType _targetMoveType;
        /// <summary>
        /// Set from the spell's AoE impact interval or the character's attack interval.
        /// AoeImpactPeriodicBuff uses it as its lifetime in ticks.
        /// </summary>
        protected int _impactInterval;
        protected FixedPoint _pushImpulse;
        protected FixedPoint _damage;
        /// <summary>
        /// Zero means no main-building scaling. Characters always get zero here.
        /// </summary>
        protected FixedPoint _damageHqMultiplier;
        protected FixedPoint _splashRange;
        protected FixedPoint _splashReduce;
        protected bool _canImpactBuildings;
        protected bool _canImpactTroops;
        protected LogicSummonCondition _summonCondition;
        protected CardIdEnum _summonCardId;
        protected ushort _summonLevel;
        protected int _summonCount;
        protected SummonOptions _summonOptions;
        protected LogicBuffCondition _buffCondition;
        protected LogicBuffType _buffType;
        protected int _buffInterval;
        protected FixedPoint _buffModifier;
        private ushort _shooterNumber;
        private ushort _targetNumber;
        /// <summary>
        /// Set when the launch check marked the target almost dead, so that the hit can undo that
        /// mark.
        /// </summary>
        private bool _willKillTarget;

        protected LogicDamage(LogicAttackType attackType)
        {
            AttackType = attackType;
        }

        /// <summary>
        /// Copies everything the attack needs from the shooter. It runs for new and reused pooled
        /// instances alike, so every per-attack field must be assigned here.
        /// </summary>
        public virtual void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            _shooterNumber = shooter.Number;
            _targetNumber = target != null ? target.Number : (ushort)0;
            _shooter = shooter;

            // With a target, the target's current position and altitude are used. Without one, the
            // given point becomes the aim and the attack starts already lost, so single-target
            // damage never applies.
            if (target != null)
            {
                _target = target;
                _targetPosition = target.GetPosition();
                _targetAltitude = target.GetAltitude();
                _isTargetLost = false;
            }
            else
            {
                _target = null;
                _targetPosition = targetPosition;
                _targetAltitude = FixedPoint.Zero;
                _isTargetLost = true;
            }

            _playerType = _shooter.GetPlayerType();
            _isSpell = _shooter.IsSpell();
            _pushImpulse = _shooter.GetPushImpulse();
            // The attack starts at the shooter's edge, facing the aim point. Example: a shooter at
            // (0,0) with radius 1 aiming at (3,4) starts at (0.6,0.8).
            _position = _shooter.GetPosition() + (_targetPosition - _shooter.GetPosition()).Normalize() * _shooter.GetRadius();

            _summonCardId = _shooter.GetSummonCardId();
            // A summon level of 0 falls back to the shooter's own level.
            _summonLevel = _shooter.GetSummonLevel() != 0 ? _shooter.GetSummonLevel() : _shooter.Level;
            _summonCount = _shooter.GetSummonCount();
            _summonCondition = _shooter.GetSummonCondition();

            // The options object survives pooling, so it is reset rather than recreated.
            if (_summonOptions != null)
            {
                _summonOptions.Reset();
            }

            _buffCondition = _shooter.GetBuffCondition();
            _buffType = _shooter.GetBuffType();
            _buffInterval = _shooter.GetBuffInterval();
            _buffModifier = _shooter.GetBuffModifier();

            // The shooter must be a LogicSpell when IsSpell is true and a LogicCharacter
            // otherwise, or the casts below throw.
            if (_isSpell)
            {
                _attacker = null;
                _spell = (LogicSpell)_shooter;
                _impactInterval = _spell.GetAoeImpactInterval();
                _damage = _spell.GetAoeDamage();
                _damageHqMultiplier = _spell.GetAoeHqDamageMultiplier();
                _splashRange = _spell.GetAoeRadius();
                _splashReduce = _spell.GetAoeDamageReduce();
                _isFollowTarget = false;
                _canImpactBuildings = _spell.CanImpactBuildings();
                _canImpactTroops = _spell.CanImpactTroops();
                _targetMoveType = _spell.GetTargetMoveType();
            }
            else
            {
                _spell = null;
                _attacker = (LogicCharacter)_shooter;
                _impactInterval = _attacker.GetAttackInterval();
                _damage = _attacker.GetAttackDamage();
                // Zero turns off the main-building multiplier in ImpactCharacterInAoe.
                _damageHqMultiplier = 0;
                _splashRange = _attacker.GetBulletSplashRange();
                _splashReduce = _attacker.GetBulletSplashReduce();
                _isFollowTarget = _attacker.GetBulletFollowTarget();
                _canImpactBuildings = _attacker.CanAttackBuildings();
                _canImpactTroops = _attacker.CanAttackTroops();
                _targetMoveType = _attacker.TargetMoveType;
            }

            // The death flag is cleared here. A subclass that rejects a shooter must therefore
            // call PutToDeath after base.Reset, or skip base.Reset entirely.
            _isDead = false;
            _willKillTarget = false;
        }

        /// <summary>
        /// Updates the aim to the target's current position. Once the target is null or dead, the
        /// attack is marked lost and stays lost.
        /// </summary>
        protected void FollowTarget()
        {
            if (_isTargetLost)
            {
                // When Target Lost But Splash Range More Than 0. Do DoDamage And AoeSplash At Target Last Position
                return;
            }

            if (_target == null)
            {
                _isTargetLost = true;
                return;
            }

            // A target that died this tick still supplies its position below, so the attack keeps
            // that last point.
            if (_target.GetState() == LogicGameObject.State.Death)
            {
                _isTargetLost = true;
            }

            _targetPosition = _target.GetPosition();
        }

        protected void PutToDeath()
        {
            _isDead = true;
        }

        public bool IsDead()
        {
            return _isDead;
        }

        /// <summary>
        /// Splash attacks go through DoAoeImpact around the current position. Otherwise positive
        /// damage hits only a target that is not lost, and zero or negative damage does nothing
        /// here.
        /// </summary>
        protected void DoDamage()
        {
            if (_splashRange > FixedPoint.Zero)
            {
                DoAoeImpact();
            }
            else if (_damage > 0 && !_isTargetLost)
            {
                _target.ReceiveDamage(_damage);

                if (_pushImpulse > FixedPoint.Zero)
                {
                    PushCharacter(_target);
                }
            }

            // Runs after every hit, so an almost-dead mark set at launch is removed if the target
            // survived.
            CheckThisDamageWasKillTarget();
        }

        /// <summary>
        /// Enemies are queried when damage is positive or the buff type has enemy debuff bits.
        /// Allies are queried when damage is negative or the buff type has player buff bits. With
        /// zero damage and neither kind of bit, only the summon can happen.
        /// </summary>
        protected void DoAoeImpact()
        {
            // The invalid modifier is only logged; it is still applied below.
            if (_buffModifier < FixedPoint.Zero)
            {
                UnityEngine.Debug.LogError("Invalid buff modifier " + _buffModifier + ". CardId: " + _shooter.GetCardId());
            }

            if (_summonCondition == LogicSummonCondition.OnAoeImpact)
            {
                // The summon appears at the impact point, not at the target.
                GameCore.Instance.BattleManager.LogicSummoner.SummonCharacter(_summonCardId, _summonLevel, _position, _playerType, _summonCount);
            }

            bool buffPlayer = (_buffType & LogicBuffType.PlayerBuffMask) != 0;
            bool debuffEnemy = (_buffType & LogicBuffType.EnemyDebuffMask) != 0;

            if (_damage > 0 || debuffEnemy)
            {
                HashSet<LogicCharacter> enemiesInRange = GameCore.Instance.BattleManager.CollisionHandler.GetObjectsInRange(_position, _splashRange, LogicPlayer.GetOpponentPlayerType(_playerType));

                foreach (LogicCharacter enemyInRange in enemiesInRange)
                {
                    // The mask limits which buff bits each side receives.
                    ImpactCharacterInAoe(enemyInRange, LogicBuffType.EnemyDebuffMask);
                }
            }

            if (_damage < 0 || buffPlayer)
            {
                HashSet<LogicCharacter> alliesInRange = GameCore.Instance.BattleManager.CollisionHandler.GetObjectsInRange(_position, _splashRange, _playerType);

                foreach (LogicCharacter allyInRange in alliesInRange)
                {
                    ImpactCharacterInAoe(allyInRange, LogicBuffType.PlayerBuffMask);
                }
            }
        }

        /// <summary>
        /// Skips characters this attack may not affect, then applies the masked buff. Damage
        /// follows only when its sign matches the side: positive damage goes to enemies, negative
        /// damage to allies.
        /// </summary>
        private void ImpactCharacterInAoe(LogicCharacter character, LogicBuffType buffMask)
        {
            if (character.IsTroop() && !_canImpactTroops)
            {
                return;
            }

            if (character.IsBuilding() && !_canImpactBuildings)
            {
                return;
            }

            // The character must share at least one move-type bit with the attack's target move
            // type.
            if ((character.MoveType & _targetMoveType) == 0)
            {
                return;
            }

            // Buffs skip dead characters; the damage step below has no such check.
            if (_buffCondition == LogicBuffCondition.OnAoeImpact && character.IsAlive())
            {
                character.BuffComponent.ApplyBuff(_buffType & buffMask, _buffModifier, _buffInterval);
            }

            if ((_damage > 0 && buffMask == LogicBuffType.EnemyDebuffMask) || (_damage < 0 && buffMask == LogicBuffType.PlayerBuffMask))
            {
                // Calculate AoeImpact damage depending of distance to impact

                FixedPoint reduce;

                // Damage falls off linearly, from full at the centre to _splashReduce at the
                // character's radius plus the splash range. Example: splash range 2, reduce 0.5,
                // radius 1 and distance 1.5 give 1.5 / 3 = 0.5, then 1 - 0.5 = 0.5, then 0.5 × 0.5
                // + 0.5 = 0.75.
                if (_splashReduce != FixedPoint.One)
                {
                    reduce = FixedPointVector2.Distance(_position, character.GetPosition());
                    reduce /= (character.GetRadius() + _splashRange);
                    reduce = FixedPoint.One - reduce;
                    reduce = reduce * (FixedPoint.One - _splashReduce) + _splashReduce;
                }
                else
                {
                    reduce = FixedPoint.One;
                }

                // Stacks on top of the falloff. Example: a falloff of 0.75 with multiplier 2 deals
                // 1.5 times the damage to a main building.
                if (_damageHqMultiplier != 0 && character.IsMainBuilding())
                {
                    reduce *= _damageHqMultiplier;
                }

                character.ReceiveDamage(_damage * reduce);
                
                if (_pushImpulse > FixedPoint.Zero)
                {
                    PushCharacter(character);
                }
            }
        }

        /// <summary>
        /// Pushes the character away from the impact point with a strength of _pushImpulse. Dead
        /// characters are not pushed.
        /// </summary>
        private void PushCharacter(LogicCharacter character)
        {
            if (character.IsAlive())
            {
                FixedPointVector2 impulseVector = FixedPointVector2.Zero;

                // At the exact impact point the direction would be zero, so the direction from the
                // impact point to the character's previous position is used instead.
                if (character.GetPosition() == _position)
                {
                    FixedPointVector2 directionVector = character.GetOldPosition() - _position;
                    impulseVector = directionVector.Normalize() * _pushImpulse;
                }
                else
                {
                    impulseVector = (character.GetPosition() - _position).Normalize() * _pushImpulse;
                }

                character.Push(impulseVector);
            }
        }

        /// <summary>
        /// Marks the target almost dead at launch when this hit alone will finish it. That requires
        /// a projectile that follows its target, a target with no shield, and health at or below
        /// the damage.
        /// </summary>
        protected void CheckThisDamageWillKillTarget()
        {
            if (_isFollowTarget && _target != null && _target.GetShield() == FixedPoint.Zero && _target.GetHealth() <= _damage)
            {
                _target.SetAlmostDead(true);
                _willKillTarget = true;
            }
        }

        /// <summary>
        /// Removes the mark if the target is still alive when the hit lands, then clears the flag.
        /// </summary>
        protected void CheckThisDamageWasKillTarget()
        {
            if (_isFollowTarget && _willKillTarget)
            {
                if (_target != null && _target.IsAlive())
                {
                    _target.SetAlmostDead(false);
                }

                _willKillTarget = false;
            }
        }

        /// <summary>
        /// Called once per manager tick until the instance calls PutToDeath.
        /// </summary>
        public abstract void Tick();
    }
}
