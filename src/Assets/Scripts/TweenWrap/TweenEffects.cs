namespace Assets.Scripts.TweenWrap
{
    /// <summary>
    /// Tween effect ids, each formed as a TweenComponents base plus an offset. The offsets used are
    /// 0 to 40 in steps of ten, or an implicit +1 after the previous member. The base identifies
    /// the component that an effect targets.
    /// </summary>
    public enum TweenEffects: uint
    {
        None = 0,
        //Transform
        Transform_Move              = (uint)TweenComponents.Transform,
        /// <summary>
        /// Offsets step by ten, so this value is 0x0A0000 + 10 = 0x0A000A.
        /// </summary>
        Transform_LocalMove         = (uint)TweenComponents.Transform + 10,
        Transform_Rotate            = (uint)TweenComponents.Transform + 20,
        Transform_LocalRotate       = (uint)TweenComponents.Transform + 30,
        Transform_Scale             = (uint)TweenComponents.Transform + 40,
        //SpriteRenderer
        SpriteRenderer_Color        = (uint)TweenComponents.SpriteRenderer,
        /// <summary>
        /// Implicit value, SpriteRenderer_Color plus one, which is 0x140001.
        /// </summary>
        SpriteRenderer_Fade,
        //UnityUI RectTransform
        UI_Rect_AnchorPos           = (uint)TweenComponents.UI_Rect + 10,
        UI_Rect_Pivot               = (uint)TweenComponents.UI_Rect + 20,
        //UnityUI ScrollRect
        UI_Scroll_NormalizedPos     = (uint)TweenComponents.UI_Scroll + 10,
        UI_Scroll_HorizNormPos      = (uint)TweenComponents.UI_Scroll + 20,
        UI_Scroll_VertNormPos       = (uint)TweenComponents.UI_Scroll + 30,
        //UnityUI CanvasGroup
        UI_CanvasGroup_Fade         = (uint)TweenComponents.UI_CanvasGroup,
        //UnityUI Graphic (default color)
        UI_Graphic_Color            = (uint)TweenComponents.UI_Graphic,
        /// <summary>
        /// Implicit value 0x500001, one past UI_Graphic_Color.
        /// </summary>
        UI_Graphic_Fade,
        //TextMeshPro - Text
        TextMeshPro_MaxCharacters   = (uint)TweenComponents.TextMeshPro,
    }
}
