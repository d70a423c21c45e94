/*
 * Gives one animated object its own shadow GameObject, built from the sprite-shadow or spot-shadow
 * prefab held by `AASettings` and parented to this transform. `Initialize` picks the shadow type
 * from this component's flags and the animator's active type, creates the shadow and keeps its
 * renderer hidden. `Play` shows the renderer, and `Stop` hides it. `AnimationUpdate` reapplies the
 * stored position and scale, unless `IsAATransformControlsPosition` is set, and applies the
 * alpha-adjusted color. The shadow object is destroyed when it is recreated and when this
 * component is destroyed.
 */
using UnityEngine;

namespace LorbeRen
{
  [ExecuteInEditMode, DisallowMultipleComponent]
  public class AAShadow : AABase
  {
    [Header("Спрайтовая тень")]
    [Tooltip("Включать тень, в которую будут подставляться спрайты объекта.")]
    public bool SpriteShadow;
    [Tooltip("Прозрачность тени"), Range(0f, 2f)]
    public float SpriteAlpha = 1f;
    [Tooltip("Тип объекта: обычный, симметричный шагающий, летающий")]
    public ObjectTypes ObjectType;
    [Tooltip("Использовать фиксированный спрайт для тени вместо спрайтов объекта.")]
    public Sprite UseFixedSprite;
    [Tooltip("Позиция и масштаб спрайтовой тени.")]
    public TransformData SpriteTransformData;
    [Tooltip("Смещения тени для каждого из направлений. Размер массива должен соответствовать NumDir в компоненте AATransform.")]
    public Vector3[] SpriteOffsets;

    [Header("Тень-пятно")]
    [Tooltip("Включать тень со спрайтом-пятном.")]
    public bool SpotShadow;
    [Tooltip("Прозрачность тени"), Range(0.0f, 2f)]
    public float SpotAlpha = 1f;
    [Tooltip("Позиция и масштаб тени-пятна.")]
    public TransformData SpotTransformData;
    [Tooltip("Смещения тени для каждого из направлений. Размер массива должен соответствовать NumDir в компоненте AATransform.")]
    public Vector3[] SpotOffsets;

    [System.NonSerialized]
    public ShadowTypes ActualShadowType;
    [System.NonSerialized]
    public Transform ShadowTrans;
    [System.NonSerialized]
    public TransformData ShadowTransformData;
    [System.NonSerialized]
    public SpriteRenderer ShadowRend;
    [System.NonSerialized]
    public bool IsAATransformControlsPosition;
    private Color _origColor;
    [System.NonSerialized]
    public Color ActualColor;

    /// <summary>
    /// A type is used only when this component enables it and the animator's active type matches.
    /// For example, with both flags on and the animator on SPOT, the result is SPOT; with only
    /// SpriteShadow on and the animator on SPOT, it is OFF.
    /// </summary>
    private bool CreateShadow()
    {
      ActualShadowType = SpriteShadow && Animator.actualShadowType == ShadowTypes.SPRITE 
        ? ShadowTypes.SPRITE 
        : (SpotShadow && Animator.actualShadowType == ShadowTypes.SPOT 
          ? ShadowTypes.SPOT 
          : ShadowTypes.OFF);
      // Removes any previous shadow first, so calling `Initialize` again does not leave orphaned
      // shadow objects.
      DeleteShadow();
      GameObject shadow = null;
      switch (ActualShadowType)
      {
        case ShadowTypes.OFF:
          return true;
        case ShadowTypes.SPRITE:
          shadow = Instantiate(AASettings.spriteShadow);
          if (!shadow)
            return RaiseError("Cannot instantiate Sprite Shadow.");
          ShadowTrans = shadow.transform;
          ShadowTrans.parent = transform;
          switch (ObjectType)
          {
            case ObjectTypes.COMMON:
            case ObjectTypes.SYM_WALK:
              // Ground objects get their shadow rotated 90 degrees around Z. An untouched unit
              // scale is replaced with (0.8, 1.25, 1) and written back to the serialized field, so
              // the substitution persists; any other scale is kept.
              ShadowTrans.localRotation = Quaternion.Euler(0.0f, 0.0f, 90f);
              if (SpriteTransformData.scale == Vector3.one)
              {
                SpriteTransformData.scale = new Vector3(0.8f, 1.25f, 1f);
                break;
              }
              break;
            case ObjectTypes.FLYING:
              // Flying objects keep the prefab's orientation unrotated. Object types not listed
              // here leave the prefab's rotation as it is.
              ShadowTrans.localRotation = Quaternion.identity;
              break;
          }
          ShadowTrans.localPosition = SpriteTransformData.position;
          ShadowTrans.localScale = SpriteTransformData.scale;
          break;
        case ShadowTypes.SPOT:
          shadow = Instantiate(AASettings.spotShadow);
          if (!shadow)
            return RaiseError("Cannot instantiate Spot Shadow.");
          ShadowTrans = shadow.transform;
          ShadowTrans.parent = transform;
          ShadowTrans.localPosition = SpotTransformData.position;
          ShadowTrans.localScale = SpotTransformData.scale;
          break;
        default:
          return RaiseError("Shadow type not supported: " + Animator.actualShadowType);
      }
      ShadowRend = shadow.GetComponent<SpriteRenderer>();
      if (!ShadowRend)
        return RaiseError("Sprite Renderer component not attached to AASettings." + (ActualShadowType != ShadowTypes.SPRITE ? "SpotShadow" : "SpriteShadow."));
      // Hides the instance and keeps it out of saves, so shadows created in edit mode are never
      // written into the scene or a build.
      shadow.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
      shadow.SetActive(true);
      // A fixed sprite applies only to sprite shadows; spot shadows keep the prefab's sprite.
      if (UseFixedSprite && ActualShadowType == ShadowTypes.SPRITE)
        ShadowRend.sprite = UseFixedSprite;
      _origColor = ShadowRend.color;
      ActualColor = _origColor;
      // Alpha multipliers go up to 2 so a faint prefab can be brightened. For example, prefab
      // alpha 0.6 with SpriteAlpha 2 gives 1.2, which is clamped to 1.
      ActualColor.a = Mathf.Clamp01(ActualColor.a * (ActualShadowType != ShadowTypes.SPRITE ? SpotAlpha : SpriteAlpha));
      ShadowTransformData = ActualShadowType != ShadowTypes.SPRITE ? SpotTransformData : SpriteTransformData;
      return true;
    }

    private void OnDestroy() => DeleteShadow();

    /// <summary>
    /// Destruction goes through `AATime.SafeDestroy`. The references are cleared in either case, so
    /// later null checks on them skip the shadow.
    /// </summary>
    private void DeleteShadow()
    {
      if (ShadowTrans)
        AATime.SafeDestroy(ShadowTrans.gameObject, 0.0f);
      ShadowTrans = null;
      ShadowRend = null;
    }

    /// <summary>
    /// Returns the offset array for the active type, sized to `numDir`. A null or empty array is
    /// replaced with `numDir` zero vectors and stored. A mismatched length raises an error and
    /// returns null, as does the OFF type.
    /// </summary>
    public Vector3[] GetShadowOffsets(int numDir)
    {
      switch (ActualShadowType)
      {
        case ShadowTypes.SPRITE:
          if (SpriteOffsets == null || SpriteOffsets.Length == 0)
          {
            SpriteOffsets = new Vector3[numDir];
            for (var index = 0; index < numDir; ++index)
              SpriteOffsets[index] = Vector3.zero;
          }
          else if (SpriteOffsets.Length != numDir)
          {
            RaiseError("Sprite Offsets array must consist of " + numDir + " elements.");
            return null;
          }
          return SpriteOffsets;
        case ShadowTypes.SPOT:
          if (SpotOffsets == null || SpotOffsets.Length == 0)
          {
            SpotOffsets = new Vector3[numDir];
            for (var index = 0; index < numDir; ++index)
              SpotOffsets[index] = Vector3.zero;
          }
          else if (SpotOffsets.Length != numDir)
          {
            RaiseError("Spot Offsets array must consist of " + numDir + "elements.");
            return null;
          }
          return SpotOffsets;
        default:
          return null;
      }
    }

    public override bool Initialize(AtlasAnimator rootAnimator)
    {
      base.Initialize(rootAnimator);
      // `ResetComponent` must succeed before the shadow is built. The renderer then stays hidden
      // until `Play`.
      if (!ResetComponent() || !CreateShadow())
        return false;
      if (ShadowRend)
        ShadowRend.enabled = false;
      return true;
    }

    public override bool Play()
    {
      if (!base.Play())
        return false;
      if (ShadowRend)
        ShadowRend.enabled = true;
      // Applying the update right away means the first visible frame already has the correct
      // position and color.
      AnimationUpdate();
      return true;
    }

    public override bool Stop()
    {
      if (ShadowRend)
        ShadowRend.enabled = false;
      return base.Stop();
    }

    internal override void AnimationUpdate()
    {
      switch (ActualShadowType)
      {
        case ShadowTypes.SPRITE:
          if (!IsAATransformControlsPosition)
          {
            ShadowTrans.localPosition = SpriteTransformData.position;
            ShadowTrans.localScale = SpriteTransformData.scale;
          }
          ShadowRend.color = ActualColor;
          break;
        case ShadowTypes.SPOT:
          if (!IsAATransformControlsPosition)
          {
            ShadowTrans.localPosition = SpotTransformData.position;
            ShadowTrans.localScale = SpotTransformData.scale;
          }
          ShadowRend.color = ActualColor;
          break;
      }
    }
  }
}
