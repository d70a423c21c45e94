/*
 * Two flag bits. Finished is 3, the value with both bits set.
 */
using System;

namespace Assets.Scripts.UI_new.InBattle.SwapMenu
{
    [Flags]
    internal enum SwapFinishedState
    {
        SwapMovementFinished = 1 << 0,
        CombatStarted = 1 << 1,
        Finished = 1 << 0 | 1 << 1
    }
}
