/*
 * Buff triggers and buff effect flags; LogicBuffCondition jumps from OnAttack (1) to OnAoeImpact
 * (20).
 */
using System;

namespace Assets.Scripts.Shared
{
    public enum LogicBuffCondition
    {
        None = 0,

        OnAttack = 1,

        OnAoeImpact = 20
    }

    /// <summary>
    /// Each single effect occupies one bit, and the named masks are ORs of those bits.
    /// </summary>
    [Flags]
    public enum LogicBuffType
    {
        None = 0,

        Buff_MoveSpeed = 1,
        Debuff_MoveSpeed = 2,
        Buff_AttackSpeed = 4,
        Debuff_AttackSpeed = 8,
        Buff_IncomingDamage = 16,
        Debuff_IncomingDamage = 32,
        Buff_OutgoingDamage = 64,
        Debuff_OutgoingDamage = 128,

        /// <summary>
        /// Worked values: PlayerBuffMask = 1|4|16|64 = 85 and EnemyDebuffMask = 2|8|32|128 = 170.
        /// </summary>
        PlayerBuffMask = Buff_MoveSpeed | Buff_AttackSpeed | Buff_IncomingDamage | Buff_OutgoingDamage,
        EnemyDebuffMask = Debuff_MoveSpeed | Debuff_AttackSpeed | Debuff_IncomingDamage | Debuff_OutgoingDamage,

        /// <summary>
        /// Holds only the attack-speed bits, 4|8 = 12.
        /// </summary>
        InverseValueBuffMask = Buff_AttackSpeed | Debuff_AttackSpeed,

        /// <summary>
        /// FreezingSpell and CoolingImpactMask are both 2|8 = 10, so the two names compare equal;
        /// RageSpell is 1|4|64 = 69.
        /// </summary>
        FreezingSpell = Debuff_MoveSpeed | Debuff_AttackSpeed,
        RageSpell = Buff_MoveSpeed | Buff_AttackSpeed | Buff_OutgoingDamage,
        CoolingImpactMask = Debuff_MoveSpeed | Debuff_AttackSpeed,
    }
}
