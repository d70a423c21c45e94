namespace LorbeRen
{
    /// <summary>
    /// Effect types start at 10, the same number as SoundGroups.SFX; Music is 1, like
    /// SoundGroups.MUSIC.
    /// </summary>
    public enum SoundTypes: byte
    {
        UI = 0,
        Music   = 1,
        Ambient = 2,
        Tutor = 3,
        Emotion = 4,

        DeploySFX = 10,
        DeathSFX  = 11,
        MoveSFX   = 12,
        AttackSFX = 13,
        DamageSFX = 14,

        /// <summary>
        /// The deck menu's swipe sounds, played with the UI sound settings.
        /// </summary>
        BattleDeck = UI
    }
}
