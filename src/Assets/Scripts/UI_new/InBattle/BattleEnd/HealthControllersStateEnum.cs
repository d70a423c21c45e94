/*
 * One flag bit for each side's finish. BothHealthControllersFinished is 3, so (state & Both) ==
 * Both holds only when both bits are set.
 */
using System;

namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    [Flags]
    enum HealthControllersStateEnum
    {
        PlayerHealthControllerFinished = 1 << 0,
        EnemyHealthControllerFinished = 1 << 1,
        BothHealthControllersFinished = 1 << 0 | 1 << 1
    }
}
