/*
 * Freezing spell: on its first tick it enters Attack and deals area damage once at its position,
 * then it enters Death when _localTick reaches AoeImpactInterval; for example, a value of 30 kills
 * it on the 31st Tick call.
 */
using Mathfp;
using Assets.Scripts.Logic.Data;

namespace Assets.Scripts.Logic {
    public class LogicSpell_Freezing : LogicSpell
    {
        public LogicSpell_Freezing(LogicGameObjectData data) : base(data)
        {
        }

        public override void Tick() {
            if (_localTick == 0) {
                SetState(LogicGameObject.State.Attack);
                GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
            }
            else if (_localTick == GetAoeImpactInterval()) {
                SetState(LogicGameObject.State.Death);
            }

            _localTick += 1;
        }
    }
}
