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

        // Other names the battle code uses for the two sides: White is player A, the user, and
        // the enemy of Black (Red); Black is the opponent.
        A = White,
        User = White,
        Red = White,
        Opponent = Black,

        Any = 2,

        Nobody = 255
    }
}
