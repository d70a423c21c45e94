namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Wall is 0, so a zero-filled MapCellType[,] grid is all walls.
    /// </summary>
    public enum MapCellType
    {
        Wall = 0,
        /// <summary>
        /// The collision code's name for a wall: a blocked tile.
        /// </summary>
        Block = Wall,
        Water = 1,
        Ground = 2
    }
}
