/*
 * Object kinds as flags; Troop|Building = 3 is a valid combined value.
 */
using System;

namespace Assets.Scripts.Shared
{
    [Flags]
    public enum GameObjectTypeEnum
    {
        Unknown = 0,
        Troop = 1,
        Building = 2,
        Spell = 4
    }
}
