/*
 * Hits every eligible character in the area once on its first tick, then finishes.
 */
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public sealed class AoeImpact : LogicDamage
    {
        public AoeImpact() : base(LogicAttackType.AoeImpact) { }

        public override void Tick()
        {
            DoAoeImpact();
            PutToDeath();
        }
    }
}
