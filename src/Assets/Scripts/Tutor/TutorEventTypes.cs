namespace Assets.Scripts.Tutor
{
    /// <summary>
    /// Tutor event ids. Each block starts at its TutorEventGroups base and the members after it
    /// count up by one, so value &amp; 0xFFFF0000 gives the group. None (0) and Auto (1) lie below
    /// every group base.
    /// </summary>
    public enum TutorEventTypes : uint
    {
        None = 0,
        Undefined = None,
        Auto = 1,
        TutorMaskClicked = (uint)TutorEventGroups.Tutor,
        TutorCustomMessage,

        UIPointerEnter = (uint)TutorEventGroups.UIPointer,
        /// <summary>
        /// Implicit value 0x0A0001, one past UIPointerEnter at 0x0A0000.
        /// </summary>
        UIPointerExit,
        UIPointerDown,
        UIPointerUp,
        UIPointerClick,

        UIDragInitialize = (uint)TutorEventGroups.UIDrag,
        UIDragBegin,
        UIDrag,
        UIDragEnd,
        UIDrop,

        UIChoiceUpdateSelected = (uint)TutorEventGroups.UIChoice,
        UIChoiceSelect,
        UIChoiceDeselect,

        UINavigationScroll = (uint)TutorEventGroups.UINavigation,
        UINavigationMove,
        UINavigationSubmit,
        UINavigationCancel,

        MonoStart = (uint)TutorEventGroups.Mono,
        MonoEnable,
        MonoDisable,
        /// <summary>
        /// Implicit value 0x140003, the last member of the Mono block.
        /// </summary>
        MonoDestroy
    }
}
