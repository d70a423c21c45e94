/*
 * Tracks timed stat modifiers and the freeze and rage spell timers for one game object, and
 * applies them to damage, attack interval and move speed. ApplyBuff splits a flag mask into
 * single-bit slots, each holding a modifier and a tick countdown. A hard freeze only sets its own
 * counter and triggers the listener's effect; a rage sets its counter and also fills slots. Tick
 * must run once per game tick to age every slot and counter, and Activate resets everything to
 * inactive. GetActiveModifier and the Process methods read the slots, treating an expired slot as
 * a multiplier of one.
 */
using System.Collections.Generic;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic.Component
{
    public class BuffComponent : LogicComponent
    {
        /// <summary>
        /// One modifier slot whose modifier counts only while fewer ticks have passed than its
        /// interval, so an interval of zero or less is inactive from the start.
        /// </summary>
        private class Buff
        {
            private FixedPoint _modifier;
            private int _interval;
            private int _currentInterval;

            public Buff()
            {
                Setup(FixedPoint.Zero, 0);
            }

            /// <summary>
            /// Restarts the countdown, so reapplying a buff overwrites the old modifier and
            /// interval instead of stacking with them.
            /// </summary>
            public void Setup(FixedPoint modifier, int interval)
            {
                _modifier = modifier;
                _interval = interval;
                _currentInterval = 0;
            }

            /// <summary>
            /// Counting stops at the interval, so the counter never runs past it.
            /// </summary>
            public void Tick()
            {
                if (IsActive())
                {
                    _currentInterval++;
                }
            }

            public bool IsActive()
            {
                return _currentInterval < _interval;
            }

            public FixedPoint GetModifier()
            {
                return _modifier;
            }

            /// <summary>
            /// Example: an interval of 5 after 2 ticks gives 3; once expired, the result is 0.
            /// </summary>
            public int GetRemainingInterval()
            {
                return !IsActive() ? 0 : _interval - _currentInterval;
            }
        }

        /// <summary>
        /// Holds one slot per single-bit buff type. ApplyBuff and the Process methods index it
        /// directly, so any bit outside these eight keys would throw on lookup.
        /// </summary>
        private Dictionary<LogicBuffType, Buff> _buffs;
        /// <summary>
        /// Both counters use -1 for idle, a positive value while running, and 0 for the single tick
        /// after a run ends.
        /// </summary>
        private int _remainingFreezeInterval;
        private int _remainingRageInterval;

        public BuffComponent(LogicGameObject parent)
            : base(Kind.Buff, parent)
        {
            _buffs = new Dictionary<LogicBuffType, Buff>();
            _buffs[LogicBuffType.Buff_AttackSpeed] = new Buff();
            _buffs[LogicBuffType.Debuff_AttackSpeed] = new Buff();
            _buffs[LogicBuffType.Buff_IncomingDamage] = new Buff();
            _buffs[LogicBuffType.Debuff_IncomingDamage] = new Buff();
            _buffs[LogicBuffType.Buff_OutgoingDamage] = new Buff();
            _buffs[LogicBuffType.Debuff_OutgoingDamage] = new Buff();
            _buffs[LogicBuffType.Buff_MoveSpeed] = new Buff();
            _buffs[LogicBuffType.Debuff_MoveSpeed] = new Buff();
        }

        public bool IsFreezed()
        {
            return _remainingFreezeInterval > 0;
        }

        public bool IsRaged()
        {
            return _remainingRageInterval > 0;
        }

        /// <summary>
        /// True for one tick only: Tick moves the counter from 1 to 0, and on the next tick from 0
        /// to -1.
        /// </summary>
        public bool IsFreezeJustFinished()
        {
            return _remainingFreezeInterval == 0;
        }

        public bool IsRageJustFinished()
        {
            return _remainingRageInterval == 0;
        }

        /// <summary>
        /// Both counters decrement only while non-negative, so an idle -1 stays put. Example:
        /// ApplyBuff with interval 3 sets 3, and ticks leave 2, 1, 0, -1; at 0 the animate call
        /// fires once with an interval of zero to end the effect.
        /// </summary>
        public override void Tick()
        {
            foreach (KeyValuePair<LogicBuffType, Buff> keyValuePair in _buffs)
            {
                keyValuePair.Value.Tick();
            }

            if (_remainingFreezeInterval >= 0)
            {
                _remainingFreezeInterval--;
            }

            if (_remainingRageInterval >= 0)
            {
                _remainingRageInterval--;
            }

            if (_remainingFreezeInterval == 0)
            {
                AnimateFreeze();
            }

            if (_remainingRageInterval == 0)
            {
                AnimateRage();
            }
        }

        /// <summary>
        /// Resets every slot to inactive and both spell counters to idle -1, so no just-finished
        /// signal fires right after activation.
        /// </summary>
        public override void Activate()
        {
            foreach (KeyValuePair<LogicBuffType, Buff> keyValuePair in _buffs)
            {
                keyValuePair.Value.Setup(FixedPoint.Zero, 0);
            }

            _remainingFreezeInterval = -1;
            _remainingRageInterval = -1;
        }

        /// <summary>
        /// Returns one for an expired slot, the neutral factor for the multiplications in the
        /// Process methods.
        /// </summary>
        public FixedPoint GetActiveModifier(LogicBuffType mask)
        {
            return !_buffs[mask].IsActive() ? FixedPoint.One : _buffs[mask].GetModifier();
        }

        public int GetRemainingInterval(LogicBuffType mask)
        {
            return _buffs[mask].GetRemainingInterval();
        }

        /// <summary>
        /// A zero or negative active attack-speed debuff counts as a full stop, the same as a
        /// freeze.
        /// </summary>
        public bool IsAttackDisabledByBuff()
        {
            return IsFreezed() || GetActiveModifier(LogicBuffType.Debuff_AttackSpeed) <= 0;
        }

        /// <summary>
        /// Same rule as for attacks, applied to the move-speed debuff.
        /// </summary>
        public bool IsMoveDisabledByBuff()
        {
            return IsFreezed() || GetActiveModifier(LogicBuffType.Debuff_MoveSpeed) <= 0;
        }

        /// <summary>
        /// A FreezingSpell with a zero modifier is a hard freeze: it only sets the freeze counter
        /// and returns. A RageSpell sets the rage counter and then still applies its bits as slots.
        /// Other masks that share a bit with FreezingSpell show the cooling effect before their
        /// slots are set.
        /// </summary>
        public void ApplyBuff(LogicBuffType mask, FixedPoint modifier, int interval)
        {
            var isHardFreeze = false;
            if (mask == LogicBuffType.FreezingSpell && modifier == FixedPoint.Zero)
            {
                _remainingFreezeInterval = interval;
                AnimateFreeze();
                isHardFreeze = true;
            }
            else if (mask == LogicBuffType.RageSpell)
            {
                _remainingRageInterval = interval;
                AnimateRage();
            }
            else if ((mask & LogicBuffType.FreezingSpell) != 0)
            {
                AnimateCooling();
            }

            if (isHardFreeze)
            {
                return;
            }

            LogicBuffType logicBuffType;
            var remainingBits = (int) mask;
            // Walks the set bits of the mask, lowest first; remainingBits & -remainingBits isolates
            // the lowest one, so a combined mask such as 0b0110 applies 0b0010, then 0b0100.
            while (remainingBits != 0)
            {
                logicBuffType = (LogicBuffType) (remainingBits & -remainingBits);
                // Inverse flags store 1/modifier, so 0.5 becomes 2. The inverted value applies
                // only to that bit, and a zero modifier divides by zero.
                var slotModifier = modifier;
                if ((logicBuffType & LogicBuffType.InverseValueBuffMask) != 0)
                {
                    slotModifier = FixedPoint.One / modifier;
                }

                // Every bit gets the same interval, so all slots set by one call expire together.
                _buffs[logicBuffType].Setup(slotModifier, interval);
                // Clearing the bit just applied ends the loop once no bits remain.
                remainingBits ^= (int) logicBuffType;
            }
        }

        /// <summary>
        /// Skipped while the parent is in Stasis unless forced. A forced stop, or a counter at or
        /// below zero, sends an interval of zero.
        /// </summary>
        private void AnimateFreeze(bool forceStop = false)
        {
            if (GetParent().GetState() != LogicGameObject.State.Stasis || forceStop)
            {
                var interval = _remainingFreezeInterval <= 0 ? 0 : _remainingFreezeInterval;
                GetParent().GetListener().AnimateFreezeFX(GetParent().GetGameObjectBase(), !forceStop ? interval : 0);
            }
        }

        /// <summary>
        /// Passes the raw freeze counter, which is -1 when no hard freeze is running.
        /// </summary>
        private void AnimateCooling()
        {
            if (GetParent().GetState() != LogicGameObject.State.Stasis)
            {
                GetParent().GetListener().AnimateCoolingFX(GetParent().GetGameObjectBase(), _remainingFreezeInterval);
            }
        }

        private void AnimateRage(bool forceStop = false)
        {
            if (GetParent().GetState() != LogicGameObject.State.Stasis || forceStop)
            {
                GetParent().GetListener().AnimateRageFX(GetParent().GetGameObjectBase(),
                    !forceStop ? _remainingRageInterval : 0);
            }
        }

        /// <summary>
        /// With forceStop true, both effects are sent an interval of zero even in Stasis.
        /// </summary>
        public void AnimateSpellBuffs(bool forceStop = false)
        {
            AnimateFreeze(forceStop);
            AnimateRage(forceStop);
        }

        /// <summary>
        /// Both slots multiply in turn. Example: 10 damage with an active 1.5 buff and an active
        /// 0.5 debuff gives 10 × 1.5 × 0.5 = 7.5.
        /// </summary>
        public FixedPoint ProcessIncomingDamage(FixedPoint incomingDamage)
        {
            if (_buffs[LogicBuffType.Buff_IncomingDamage].IsActive())
            {
                incomingDamage *= _buffs[LogicBuffType.Buff_IncomingDamage].GetModifier();
            }

            if (_buffs[LogicBuffType.Debuff_IncomingDamage].IsActive())
            {
                incomingDamage *= _buffs[LogicBuffType.Debuff_IncomingDamage].GetModifier();
            }

            return incomingDamage;
        }

        /// <summary>
        /// Same two-slot multiplication as for incoming damage, applied to the damage this object
        /// deals.
        /// </summary>
        public FixedPoint ProcessOutgoingDamage(FixedPoint outgoingDamage)
        {
            if (_buffs[LogicBuffType.Buff_OutgoingDamage].IsActive())
            {
                outgoingDamage *= _buffs[LogicBuffType.Buff_OutgoingDamage].GetModifier();
            }

            if (_buffs[LogicBuffType.Debuff_OutgoingDamage].IsActive())
            {
                outgoingDamage *= _buffs[LogicBuffType.Debuff_OutgoingDamage].GetModifier();
            }

            return outgoingDamage;
        }

        /// <summary>
        /// The modifier scales the interval itself, so a factor below one shortens the wait between
        /// attacks. Example: 20 with an active 0.5 buff gives 10.
        /// </summary>
        public ushort ProcessAttackInterval(ushort attackInterval)
        {
            var fixedPoint = (FixedPoint) attackInterval;
            if (_buffs[LogicBuffType.Buff_AttackSpeed].IsActive())
            {
                fixedPoint *= _buffs[LogicBuffType.Buff_AttackSpeed].GetModifier();
            }

            if (_buffs[LogicBuffType.Debuff_AttackSpeed].IsActive())
            {
                fixedPoint *= _buffs[LogicBuffType.Debuff_AttackSpeed].GetModifier();
            }

            return fixedPoint.ToUShort();
        }

        /// <summary>
        /// Same two-slot multiplication, applied to move speed.
        /// </summary>
        public FixedPoint ProcessMoveSpeed(FixedPoint moveSpeed)
        {
            if (_buffs[LogicBuffType.Buff_MoveSpeed].IsActive())
            {
                moveSpeed *= _buffs[LogicBuffType.Buff_MoveSpeed].GetModifier();
            }

            if (_buffs[LogicBuffType.Debuff_MoveSpeed].IsActive())
            {
                moveSpeed *= _buffs[LogicBuffType.Debuff_MoveSpeed].GetModifier();
            }

            return moveSpeed;
        }
    }
}
