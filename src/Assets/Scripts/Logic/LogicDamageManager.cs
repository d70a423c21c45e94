/*
 * Owns every active damage object and recycles finished ones through one stack per attack type.
 * DoDamage creates or reuses an instance for the shooter's attack type and resets it. It adds the
 * instance to the active list unless Reset already marked it dead. Tick advances each active
 * instance once and moves dead ones back into the pool named by their own AttackType. Reset drops
 * both active and pooled instances.
 */
using System;
using System.Collections.Generic;
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public class LogicDamageManager
    {
        private LogicDamage[] _t_damages;
        private LogicDamage _t_damage;
        private List<LogicDamage> _damages = new List<LogicDamage>();
        /// <summary>
        /// Holds one stack per attack type except None. Instances return to the stack named by
        /// their own AttackType.
        /// </summary>
        private Dictionary<LogicAttackType, Stack<LogicDamage>> _damagesPool = new Dictionary<LogicAttackType, Stack<LogicDamage>>();

        public LogicDamageManager()
        {
            foreach (LogicAttackType attackType in Enum.GetValues(typeof(LogicAttackType)))
            {
                if (attackType == LogicAttackType.None) continue;

                _damagesPool[attackType] = new Stack<LogicDamage>();
            }
        }

        public void DoDamage(LogicGameObject shooter, LogicCharacter target)
        {
            // The target must be non-null, because its position is read here.
            LogicDamage damage = CreateDamage(shooter, target.GetPosition(), target);

            if (damage != null)
            {
                _damages.Add(damage);
            }
        }

        /// <summary>
        /// Aims at a point with no target, so the attack starts lost.
        /// </summary>
        public void DoDamage(LogicGameObject shooter, FixedPointVector2 position)
        {
            LogicDamage damage = CreateDamage(shooter, position, null);

            if (damage != null)
            {
                _damages.Add(damage);
            }
        }

        public void Tick()
        {
            // Loops over a snapshot, so removing finished instances does not disturb the loop.
            // Damages created during this pass are first ticked on the next call.
            _t_damages = _damages.ToArray();

            for (int i = 0; i < _t_damages.Length; i++)
            {
                _t_damage = _t_damages[i];
                _t_damage.Tick();

                if (_t_damages[i].IsDead())
                {
                    _damages.Remove(_t_damage);
                    // The instance goes back to the pool right away, so any reference still held
                    // may later see it reused by another DoDamage.
                    _damagesPool[_t_damage.AttackType].Push(_t_damage);
                }
            }
        }

        private LogicDamage CreateDamage(LogicGameObject shooter, FixedPointVector2 targetPosition, LogicCharacter target)
        {
            LogicDamage damage = null;

            // None, and any type without a pool, fall through to the switch. Its default branch
            // logs an error and leaves the result null.
            if (_damagesPool.ContainsKey(shooter.GetAttackType()) && _damagesPool[shooter.GetAttackType()].Count > 0)
            {
                damage = _damagesPool[shooter.GetAttackType()].Pop();
            }
            else
            {
                switch (shooter.GetAttackType())
                {
                    case LogicAttackType.Melee:
                        damage = new MeleeDamage();
                        break;
                    case LogicAttackType.RangeProjectile:
                        damage = new RangeProjectileDamage();
                        break;
                    case LogicAttackType.RangeFlowTriangle:
                        damage = new TriangleDamage();
                        break;
                    case LogicAttackType.DropProjectile:
                        damage = new DropProjectileDamage();
                        break;
                    case LogicAttackType.AoeImpact:
                        damage = new AoeImpact();
                        break;
                    case LogicAttackType.CustomAoeImpact:
                        damage = new CustomAoeImpact();
                        break;
                    case LogicAttackType.AoeImpactPeriodicBuff:
                        damage = new AoeImpactPeriodicBuff();
                        break;
                    // MeleeDamage reports Melee as its AttackType. Finished instances created here
                    // are therefore pooled and reused as Melee, and this type always allocates new
                    // ones.
                    case LogicAttackType.LightingWithCharge:
                        damage = new MeleeDamage();
                        break;
                    case LogicAttackType.PassThroughProjectile:
                        damage = new PassThroughProjectileDamage();
                        break;
                    default:
                        UnityEngine.Debug.LogError("Unknown attack type: " + shooter.GetAttackType() + ". CardId:" + shooter.GetCardId());
                        break;
                }
            }

            if (damage != null)
            {
                damage.Reset(shooter, target, targetPosition);

                // An instance that rejected its shooter during Reset goes straight back to the
                // pool and the caller gets null, so nothing is added to the active list.
                if (damage.IsDead())
                {
                    _damagesPool[damage.AttackType].Push(damage);
                    damage = null;
                }
            }

            return damage;
        }

        /// <summary>
        /// Drops active and pooled instances alike. The per-type stacks themselves stay in place,
        /// so later creation still works.
        /// </summary>
        public void Reset()
        {
            _damages.Clear();

            foreach (KeyValuePair<LogicAttackType, Stack<LogicDamage>> keyValuePair in _damagesPool)
            {
                keyValuePair.Value.Clear();
            }
        }
    }
}
