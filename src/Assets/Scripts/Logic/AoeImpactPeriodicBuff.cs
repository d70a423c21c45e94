/*
 * Applies an area impact on the first tick and again every buff interval, and finishes once the
 * impact interval has elapsed.
 */
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class AoeImpactPeriodicBuff : LogicDamage
    {
        private int _localTick;

        public AoeImpactPeriodicBuff() : base(LogicAttackType.AoeImpactPeriodicBuff) { }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            base.Reset(shooter, target, targetPosition);

            _localTick = 0;

            // PutToDeath has to come after base.Reset, which clears the death flag. A zero buff
            // interval would make the modulo in Tick divide by zero, and a zero or negative impact
            // interval would never end.
            if (_impactInterval <= 0 || _buffInterval <= 0)
            {
                UnityEngine.Debug.LogError("Can't create " + GetType() + ". Invalid impact / buff interval. CardId: " + shooter.GetCardId());
                PutToDeath();
            }
        }

        public override void Tick()
        {
            // Example: with impact interval 10 and buff interval 3, impacts happen at local ticks
            // 0, 3, 6 and 9, and the tenth call ends the impact.
            if (_localTick % _buffInterval == 0)
            {
                DoAoeImpact();
            }

            _localTick++;

            if (_localTick == _impactInterval)
            {
                PutToDeath();
            }
        }
    }
}
