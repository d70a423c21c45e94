/*
 * Log categories as single-bit flags, so a filter can combine several of them.
 */
using System;

namespace Assets.Scripts.Shared
{
    /// <summary>
    /// For example, Network|Ui = 18 selects both categories; Unknown (0) selects none.
    /// </summary>
    [Flags]
    public enum LogTypeEnum
    {
        Unknown = 0,

        System = 1,
        Network = 2,
        BaseGameObjectLogic = 4,
        BattleSystemActions = 8,
        Ui = 16,
        Astar = 32,
        Sound = 64,
        Purchasing = 128,
        PushNotifications = 256,
    }
}
