namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Only White 0 and Black 1 name a single side; Unknown is -1.
    /// </summary>
    public enum LogicPlayerType
    {
        Unknown = -1,

        White = 0,
        Black = 1,

        Any = 2,

        Nobody = 255
    }
}
