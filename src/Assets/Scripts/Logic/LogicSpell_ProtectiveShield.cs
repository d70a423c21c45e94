/*
 * Applies the spell's area effect once on its first tick and plays a disappear animation half the
 * disappear duration before the impact interval ends. It dies at the impact interval plus half the
 * duration.
 */
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic
{
    public class LogicSpell_ProtectiveShield : LogicSpell
    {
        private const int _disappearDuration = 10;

        private int _disappearStartTick;
        private int _lifetime;

        public LogicSpell_ProtectiveShield(LogicGameObjectData data) : base(data)
        {
        }

        public override void Tick()
        {
            if (_localTick == 0)
            {
                // Example: an interval of 30 starts the disappear animation at 25 and sets Death
                // at 35. A start of 0 never reaches the else branch.
                _disappearStartTick = GetAoeImpactInterval() - _disappearDuration / 2;
                _lifetime = _disappearStartTick + _disappearDuration;

                SetState(State.Attack);
                GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
            }
            else if (_localTick == _disappearStartTick)
            {
                GetListener().ProcessAnimatorAction(AnimatorActions.Play_DISAPPEAR, GetGameObjectBase());
            }

            if (_localTick == _lifetime)
            {
                SetState(State.Death);
            }

            _localTick++;
        }
    }
}
