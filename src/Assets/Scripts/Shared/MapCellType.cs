namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Wall is 0, so a zero-filled MapCellType[,] grid is all walls.
    /// </summary>
    public enum MapCellType
    {
        Wall = 0,
        Water = 1,
        Ground = 2
    }
}
