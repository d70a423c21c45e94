namespace LorbeRen
{
    /// <summary>
    /// No member is 0, so a default value matches neither group.
    /// </summary>
    public enum SoundGroups: byte
    {
        MUSIC = 1,

        SFX = 10
    }
}
