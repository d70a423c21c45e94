using System;

namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Ground|Flying is 3, a value that matches both move types.
    /// </summary>
    [Flags]
    public enum LogicMoveType
    {
        None = 0,

        Ground = 1,
        Flying = 2,

        /// <summary>
        /// Shown as the target type of units that attack only buildings.
        /// </summary>
        Building = 4
    }
}
