namespace LorbeRen
{
    /// <summary>
    /// EnumLength equals the count of real members (0 to 3), so a new member takes 4 and EnumLength
    /// becomes 5.
    /// </summary>
    public enum MaterialFXTypes : byte
    {
        Damage = 0,
        Restore = 1,

        Freeze = 2,
        Rage = 3,

        // Change this when adding new members
        EnumLength = 4
    }
}
