/*
 * Holds a character's health and shield, sending each hit to the shield before health and
 * regenerating the shield after a quiet spell. ReceiveDamage resets the since-hit counter that
 * Tick advances. Burn bypasses the shield and stops regeneration until Activate resets both values
 * to their maxima. Every change is reported to the parent's listener.
 */
using Assets.Scripts.Logic;
using Mathfp;

namespace Assets.Scripts.Logic.Component
{
    public class HealthComponent : LogicComponent
    {
        private LogicCharacter _parent;
        public FixedPoint Health;
        public FixedPoint Shield;
        /// <summary>
        /// Stays at -1 until the first hit, which keeps regeneration off before then.
        /// </summary>
        private int _ticksSinceHit;
        private bool _burnStarted;

        public HealthComponent(LogicCharacter parent)
            : base(Kind.Health, parent)
        {
            _parent = parent;
        }

        public override void Tick()
        {
            if (!_burnStarted && _ticksSinceHit != -1)
            {
                // Regeneration steps only on ticks divisible by ten, once the restore interval has
                // passed since the last hit; a restore interval of -1 turns it off. Example: with
                // an interval of 30, a hit resets the counter to 0, and the first step lands on
                // the first multiple-of-ten tick after about 30 more ticks.
                if (GameCore.Instance.BattleManager.CurrentTick % 10 == 0 &&
                    _parent.GetShieldRestoreInterval() != -1 &&
                    _ticksSinceHit >= _parent.GetShieldRestoreInterval() &&
                    Shield < _parent.GetMaxShield())
                {
                    if (Shield == FixedPoint.Zero)
                    {
                        _parent.GetListener().ShieldStartedRestore(_parent.GetGameObjectBase());
                    }

                    // Capped at the maximum, so the last step never overshoots it.
                    Shield = FixedPoint.Min(_parent.GetMaxShield(), Shield + _parent.GetShieldRestoreValue());
                    _parent.GetListener().HealthChanged(_parent.GetGameObjectBase(), false, false, false, true);
                }

                _ticksSinceHit++;
            }
        }

        public bool IsAlive()
        {
            return Health > FixedPoint.Zero;
        }

        public override void Activate()
        {
            Health = _parent.GetMaxHealth();
            Shield = _parent.GetMaxShield();
            _ticksSinceHit = -1;
            _burnStarted = false;
        }

        /// <summary>
        /// Any remaining shield absorbs the whole hit, and excess damage does not carry over to
        /// health. Example: a shield of 3 and damage of 10 leave the shield at 0 and health
        /// unchanged.
        /// </summary>
        public void ReceiveDamage(FixedPoint damage)
        {
            if (Shield > FixedPoint.Zero)
            {
                Shield = FixedPoint.Max(Shield - damage, FixedPoint.Zero);
                _parent.GetListener().HealthChanged(_parent.GetGameObjectBase(), false, false, true, false);
                if (Shield == FixedPoint.Zero)
                {
                    _parent.GetListener().ShieldFinished(_parent.GetGameObjectBase());
                }
            }
            else
            {
                Health -= damage;
                _parent.GetListener().HealthChanged(_parent.GetGameObjectBase(), true, false, false, false);
            }

            _ticksSinceHit = 0;
        }

        /// <summary>
        /// Health can drop below zero here; IsAlive only reports whether it is still above zero.
        /// </summary>
        public void Burn(FixedPoint damage)
        {
            if (!_burnStarted)
            {
                _burnStarted = true;
                _parent.GetGameObjectBase().Animator.HealthBar.ShowHealthInsteadOfShield(true);
            }

            Health -= damage;
            _parent.GetListener()
                .HealthChanged(_parent.GetGameObjectBase(), _parent.IsMainBuilding(), false, false, false);
        }
    }
}
