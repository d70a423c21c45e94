/*
 * Movement kinds as flags; combined values like Ground|LowFlying = 3 are allowed.
 */
using System;

namespace Assets.Scripts.Shared
{
    [Flags]
    public enum BaseGameObjectMovementType
    {
        None = 0,
        Ground = 1,
        LowFlying = 2,
        HighFlying = 4,
    }
}
