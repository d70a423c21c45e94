/*
 * Slides a RectTransform along one anchored axis between a shown and a hidden offset with a
 * DOTween tween. The duration and ease come from a HideAnimationSettings asset that Awake loads
 * from Resources. If that load returns null, Awake uses the shared default instead.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class Hideable : MonoBehaviour
{
    public HideSide side;
    public HideAnimationSettings settings;
    public float shiftShown;
    public float shiftHidden;
    private RectTransform rect_;
    /// <summary>
    /// Looks up the RectTransform on first use and caches it for later calls.
    /// </summary>
    private RectTransform rect => rect_ ?? (rect_ = GetComponent<RectTransform>());

    void Awake(){
        settings = Resources.Load<HideAnimationSettings>("MenuHideAnimationSettings");
        if(settings == null)
            settings = HideAnimationSettings.defaultSettings;
            
    }

    public void SetVisibility(bool visible)
    {
        // Left and Right move the X anchor; every other side moves Y.
        if (side == HideSide.Left || side == HideSide.Right)
             rect.DOAnchorPosX(visible ? shiftShown : shiftHidden, settings.hideAnimationDuration).SetEase(settings.ease);
        else
             rect.DOAnchorPosY(visible ? shiftShown : shiftHidden, settings.hideAnimationDuration).SetEase(settings.ease);
    }

    public void Show()
    {
        SetVisibility(true);
    }

    public void Hide()
    {
        SetVisibility(false);
    }
    
}

[CreateAssetMenu(fileName = "Animations", menuName = "HideAnimationSettings", order = 1)]
public class HideAnimationSettings : ScriptableObject
{
    public float hideAnimationDuration = 0.5f;
    public Ease ease;
    private static HideAnimationSettings defaultSettings_;
    /// <summary>
    /// Loaded on first access and cached in a static field shared by all callers.
    /// </summary>
    public static HideAnimationSettings defaultSettings => defaultSettings_ ?? (defaultSettings_ = Resources.Load<HideAnimationSettings>("MenuHideAnimationSettings"));
}
