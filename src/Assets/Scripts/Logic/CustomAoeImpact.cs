/*
 * Hits the area once on its first tick using a spell's custom damage value, then finishes.
 */
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class CustomAoeImpact : LogicDamage
    {
        public CustomAoeImpact () : base (LogicAttackType.CustomAoeImpact) { }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            // This check runs before base.Reset, because base.Reset would cast a non-spell shooter
            // to LogicCharacter and clear the death flag set here.
            if (!shooter.IsSpell())
            {
                UnityEngine.Debug.LogError("This attack type is for spells only: " + AttackType + ". CardId: " + shooter.GetCardId());
                PutToDeath();
                return;
            }

            base.Reset(shooter, target, targetPosition);
            // Replaces the AoE damage that base.Reset took from the spell.
            _damage = _spell.GetCustomAoeDamage();
        }

        public override void Tick()
        {
            DoAoeImpact();
            PutToDeath();
        }
    }
}
