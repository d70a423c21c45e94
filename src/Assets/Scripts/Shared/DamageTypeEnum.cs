/*
 * Damage kinds as bit flags, so one value can mix types, for example Fiery|Icy = 10.
 */
using System;

namespace Assets.Scripts.Shared
{
    [Flags]
    public enum DamageTypeEnum
    {
        None = 0,
        Physical = 1,
        Fiery = 2,
        Electrical = 4,
        Icy = 8,
        Biological = 16
    }
}
