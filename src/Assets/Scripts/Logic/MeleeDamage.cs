/*
 * Applies the attack once on its first tick, to the target alone or as splash when the shooter has
 * a splash range, then finishes.
 */
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class MeleeDamage : LogicDamage
    {
        public MeleeDamage() : base(LogicAttackType.Melee) { }

        public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
        {
            base.Reset(shooter, target, targetPosition);
        }

        public override void Tick()
        {
            DoDamage();
            PutToDeath();
        }
    }
}
