namespace Assets.Scripts.TweenWrap
{
    /// <summary>
    /// Base ids for tween targets. Each is a multiple of 0x10000, so TweenEffects can add small
    /// offsets to a base without reaching the next component.
    /// </summary>
    public enum TweenComponents: uint
    {
        Transform               = 0x0A0000,
        SpriteRenderer          = 0x140000,
        //UnityUIComponents
        UI_Rect                 = 0x320000,
        UI_Scroll               = 0x3C0000,
        UI_CanvasGroup          = 0x460000,
        UI_Graphic              = 0x500000,
        //Other
        TextMeshPro             = 0xC80000,
    }
}
