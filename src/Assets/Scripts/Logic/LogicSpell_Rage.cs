/*
 * Applies its area effect in the Attack state on the first tick and switches to Death when the
 * local tick reaches the impact interval, so it lives for interval plus one ticks.
 */
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Logic.Data;
using Mathfp;

namespace Assets.Scripts.Logic
{
    public class LogicSpell_Rage : LogicSpell
    {
        public LogicSpell_Rage(LogicGameObjectData data) : base(data)
        {
        }

        public override void Tick()
        {
            if (_localTick == 0)
            {
                SetState(State.Attack);
                GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
            }
            else if (_localTick == GetAoeImpactInterval())
            {
                SetState(State.Death);
            }

            _localTick++;
        }
    }
}
