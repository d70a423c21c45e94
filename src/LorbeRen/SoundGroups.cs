namespace LorbeRen
{
    /// <summary>
    /// No member is 0, so a default value matches neither group.
    /// </summary>
    public enum SoundGroups: byte
    {
        MUSIC = 1,

        SFX = 10,

        // Names of the effects group for callers that split it; this manager keeps one effects
        // group, so each is SFX and combining them with | stays SFX.
        Effects_Managed    = SFX,
        Effects_NonManaged = SFX,
        Effects_Remote     = SFX
    }
}
