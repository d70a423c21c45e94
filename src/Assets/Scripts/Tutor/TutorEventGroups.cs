namespace Assets.Scripts.Tutor
{
    /// <summary>
    /// Base values for tutor event groups. Each is a multiple of 0x10000, which leaves the low 16
    /// bits free for the members of the group.
    /// </summary>
    public enum TutorEventGroups: uint
    {
        Tutor       = 0x010000,
        UIPointer   = 0x0A0000,
        UIDrag      = 0x0B0000,
        UIChoice    = 0x0C0000,
        UINavigation  = 0x0D0000,
        Mono        = 0x140000
    }
}
