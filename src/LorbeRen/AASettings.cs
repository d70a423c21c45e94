/*
 * A single scene-wide settings component that exposes shadow, health bar, material effect,
 * deployment and timing values to the rest of the animation code through static properties that
 * read from `instance`. `Awake` registers the first component as `instance` and destroys any later
 * duplicate. `OnEnable` then calls `Initialize`. In play mode with sprite shadows, `Initialize`
 * picks a render texture format the device supports, builds the shadow camera's texture and scales
 * its display sprite, then initializes each material effect. Every static accessor dereferences
 * `instance`, so nothing may read them before some component's `Awake` has run.
 */
using UnityEngine;

namespace LorbeRen
{
  [ExecuteInEditMode, DisallowMultipleComponent]
  public class AASettings : AABase
  {
    [Header("Тени")]
    [Tooltip("Глобальный тип тени, применяемый к объектам анимации, для которых установлен тип тени DEFAULT.")]
    public ShadowTypes DefaultShadowType;
    [Tooltip("Образец тени, в которую будут подставляться спрайты объекта.")]
    public GameObject SpriteShadow;
    [Tooltip("Образец тени со спрайтом-пятном.")]
    public GameObject SpotShadow;
    [Tooltip("Коэффициент для увеличения масштаба в зависимости от высоты подъема объекта. При коэффициенте 0.1 и подъеме на 5 юнити-клеток масштаб увеличится на 0.5 и составит 1.5.")]
    public float AltitudeScaleFactor;
    [Tooltip("Значение высоты в логических клетках, на которой тень объекта будет полностью прозрачной, если включен параметр UseShadowFading в компоненте AtlasAnimator."), Range(1f, 20f)]
    public float ShadowFadeLimit;

    [Space(5f)]
    [Tooltip("Камера, которая рендерит спрайтовые тени в текстуру. На камере должен быть SpriteRenderer, который отрисовывает содержимое текстуры.")]
    public Camera ShadowCamera;
    [Tooltip("Отношение ширины камеры к высоте."), Range(0.5f, 2f)]
    public float ShadowCamAspect = 1f;
    [Tooltip("Коэффициент уменьшения размера текстуры, использующейся для рендеринга спрайтовых теней."), Range(1f, 8f)]
    public float ShadowDownsize = 2f;
    [Tooltip("Формат текстуры для теней. Заданный формат используется только для тестов в редакторе. В рантайме выбирается автоматически в зависимости от поддержки устройством.")]
    public RenderTextureFormat TextureFormat = RenderTextureFormat.R8;
    [Tooltip("Размер текстуры, использующейся для рендеринга спрайтовых теней. Вычисляется по \"orthographicSize\" камеры, указанным выше параметрам (Aspect, Downsize) и величине pixelPerUnit у спрайта, заданного в компоненте Sprite Renderer на камере."), ReadOnly]
    public Vector2 ShadowTexture;

    public static AASettings instance { get; private set; }
    public static int TPS => instance.TicksPerSecond;

    public static float defaultLifeTime
    {
      get => instance.DefaultLifeTime;
      set => instance.DefaultLifeTime = value;
    }

    public static ShadowTypes defaultShadowType
    {
      get => instance.DefaultShadowType;
      set => instance.DefaultShadowType = value;
    }

    public static GameObject spriteShadow => instance.SpriteShadow;
    public static GameObject spotShadow => instance.SpotShadow;

    public static float altitudeScaleFactor
    {
      get => instance.AltitudeScaleFactor;
      set => instance.AltitudeScaleFactor = value;
    }

    /// <summary>
    /// Converts the inspector value from logical cells to the units used by the map by multiplying
    /// by `AAMap.CellSizeA`; a setting of 5 yields 5 * CellSizeA.
    /// </summary>
    public static float shadowFadeLimit => instance.ShadowFadeLimit * AAMap.CellSizeA;

    [Header("Health Bar")]
    [Tooltip("Образцы Health Bar для игрока. Должны быть добавлены в массив в порядке увеличения их размера.")]
    public GameObject[] PlayerHealthBars;

    [Tooltip("Образцы Health Bar для врага. Должны быть добавлены в массив в порядке увеличения их размера.")]
    public GameObject[] EnemyHealthBars;

    public HBAnimParams HBAnimationParameters;

    public static GameObject[] playerHealthBars
    {
      get => instance.PlayerHealthBars;
      set => instance.PlayerHealthBars = value;
    }

    public static GameObject[] enemyHealthBars
    {
      get => instance.EnemyHealthBars;
      set => instance.EnemyHealthBars = value;
    }

    public static HBAnimParams hbAnimationParams => instance.HBAnimationParameters;

    [Header("Эффекты")]
    public Material ColorizeAndOutlineMaterial;
    public MaterialFXParams[] MaterialEffects;

    /// <summary>
    /// Requires the shared material first, then initializes effects in array order and stops at the
    /// first entry whose `Initialize` fails.
    /// </summary>
    private bool InitMaterialEffects()
    {
      if (!ColorizeAndOutlineMaterial)
        return RaiseError("Colorize And Outline Material not specified.");
      for (int index = 0; index < MaterialEffects.Length; ++index)
      {
        // The array index is cast to the effect type, so element order in `MaterialEffects` must
        // follow the order of `MaterialFXTypes` values.
        if (!MaterialEffects[index].Initialize((MaterialFXTypes) (byte) index))
          return false;
      }
      return true;
    }

    [Header("Высадка на поле")]
    public DeploymentTimer DeploymentTimer;
    [Tooltip("Время падения с заданной высоты"), ReadOnly]
    public float DeployFallTime;
    [Tooltip("Высота высадки (сброса) юнитов на поле."), Range(0.0f, 28f)]
    public float DeployAltitude = 4f;
    [Tooltip("Скорость падения, клетки/сек"), Range(1f, 40f)]
    public float DeployFallSpeed = 5f;

    [Header("Игровое поле")]
    public Transform BothIslandsPivot;
    public Transform UpperIslandPivot;
    public Transform LowerIslandPivot;

    public static Transform bothIslandsPivot => instance.BothIslandsPivot;
    public static Transform upperIslandPivot => instance.UpperIslandPivot;
    public static Transform lowerIslandPivot => instance.LowerIslandPivot;

    /// <summary>
    /// Folds a logical position into one sorting order: y is flipped against the map height so that
    /// lower y draws later, z is shifted by 14, and the result is a dot product with a per-axis
    /// multiplier, truncated and clamped to the 16-bit range.
    /// </summary>
    public static int LogicalPositionToSortingOrder(Vector3 pos, bool isAtlasAnimator = false)
    {
      // For atlas animators, heights up to 2 are treated as ground level. A position (3, 10, 1.5)
      // therefore sorts like (3, 10, 0).
      if (isAtlasAnimator && pos.z <= 2f)
        pos.z = 0.0f;
      pos = new Vector3(pos.x, AAMap.MapSizeY - pos.y, pos.z - 14f);
      int order = (int) Vector3.Dot(pos, AAMap.LogicalPositionToOrderMultiplier);
      // Clamping keeps the result within -32768..32767, so extreme positions saturate instead of
      // producing out-of-range orders.
      return Mathf.Clamp(order, short.MinValue, short.MaxValue);
    }

    [Header("Общие параметры")]
    [Tooltip("Кол-во тиков в секунду. Используется для подготовки массивов с расчетными данными (номера спрайтов, события) и ускорения работы в рантайме.")]
    public int TicksPerSecond = 25;
    [Tooltip("Максимальное время жизни в секундах для объектов, которые были инстанцированы в ходе анимации как самостоятельные.")]
    public float DefaultLifeTime = 1f;

    public static bool invertXY { get; set; }
    public static bool recalculationMode { get; set; }
    public static bool globalPause { get; set; }

    /// <summary>
    /// The camera is deactivated up front and is reactivated only on the full sprite-shadow path.
    /// With OFF or SPOT shadows it stays inactive after validation.
    /// </summary>
    private bool InitShadowCamera()
    {
      if (!ShadowCamera)
        return RaiseError("Shadow Camera not specified.");
      ShadowCamera.gameObject.SetActive(false);
      var component = ShadowCamera.GetComponent<SpriteRenderer>();
      if (!component)
        return RaiseError("Sprite Renderer not found on Shadow Camera.");
      if (!component.sprite)
        return RaiseError("Sprite not specified for Sprite Renderer on Shadow Camera.");
      if (!component.sharedMaterial)
        return RaiseError("Material not specified for Sprite Renderer on Shadow Camera.");
      if (defaultShadowType == ShadowTypes.OFF || defaultShadowType == ShadowTypes.SPOT)
        return true;
      var ppu = component.sprite.pixelsPerUnit;
      // Texture height is the camera's view height in sprite pixels divided by the downsize. For
      // example, ppu 100, orthographicSize 5 and downsize 2 give 100*5*2/2 = 500, and aspect 1.5
      // then gives width 750.
      var height = (int) (ppu * ShadowCamera.orthographicSize * 2f / ShadowDownsize);
      var width = (int) (height * ShadowCamAspect);
      // The size is stored before the minimum check, so the inspector shows the computed size even
      // when it is rejected.
      ShadowTexture.Set(width, height);
      if (width < 16 || height < 16)
        return RaiseError("Too small shadow texture size.");
      // A new texture is made only when none exists or its format or size no longer matches.
      // Otherwise the existing texture is reused.
      if (!ShadowCamera.targetTexture || ShadowCamera.targetTexture.format != TextureFormat || ShadowCamera.targetTexture.width != width || ShadowCamera.targetTexture.height != height)
      {
        ShadowCamera.targetTexture = new RenderTexture(width, height, 0, TextureFormat);
        if (ShadowCamera.targetTexture)
          ShadowCamera.targetTexture.Create();
        if (!ShadowCamera.targetTexture || !ShadowCamera.targetTexture.IsCreated())
          return RaiseError("Can't create render texture for shadows.");
        ShadowCamera.rect = new Rect(0.0f, 0.0f, 1f, 1f);
      }
      component.sharedMaterial.SetTexture("_ShadowTex", ShadowCamera.targetTexture);
      // Reads the texture back so that a material lacking the `_ShadowTex` property is reported
      // instead of silently showing no shadows.
      if (!component.sharedMaterial.GetTexture("_ShadowTex"))
        return RaiseError("Can't assign shadow render texture.");
      var size = component.sprite.bounds.size;
      // Scales the display sprite so it spans the camera's full orthographic view on both axes,
      // stretching the rendered shadow texture to fill the frame.
      var scaleY = ShadowCamera.orthographicSize * 2f / size.y;
      var scaleX = ShadowCamera.orthographicSize * 2f * ShadowCamera.aspect / size.x;
      component.transform.localScale = new Vector3(scaleX, scaleY, 1f);
      component.enabled = true;
      ShadowCamera.enabled = true;
      ShadowCamera.gameObject.SetActive(true);
      // Renders once immediately so the texture has content before the first regular frame.
      ShadowCamera.Render();
      return true;
    }

    /// <summary>
    /// Clears the error flag before the steps run, so a failed earlier attempt does not block a
    /// retry. It returns false if no instance is registered or if either step fails.
    /// </summary>
    public static bool Initialize()
    {
      if (!instance)
        return false;
      instance.isError = false;
      // Only at runtime does the device choose the format, trying R8, then RGB565, then ARGB1555,
      // and otherwise Default. In the editor the inspector's `TextureFormat` is used.
      if (Application.isPlaying && defaultShadowType == ShadowTypes.SPRITE)
      {
        var renderTextureFormat = RenderTextureFormat.Default;
        if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
          renderTextureFormat = RenderTextureFormat.R8;
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
          renderTextureFormat = RenderTextureFormat.RGB565;
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB1555))
          renderTextureFormat = RenderTextureFormat.ARGB1555;
        instance.TextureFormat = renderTextureFormat;
      }
      if (!instance.InitShadowCamera())
        return false;
      if (!instance.InitMaterialEffects())
        return false;
      // The pause and recalculation flags are reset only after both setup steps succeed.
      globalPause = false;
      recalculationMode = false;
      return true;
    }

    private void Awake()
    {
      // A second settings component destroys its own GameObject at once, leaving the first
      // registration in place.
      if (instance != null && instance != this)
      {
        DestroyImmediate(gameObject);
      }
      else
      {
        instance = this;
        if (defaultShadowType != ShadowTypes.DEFAULT)
          return;
        // DEFAULT is resolved to SPRITE here, so the global type stays concrete after the first
        // `Awake`.
        defaultShadowType = ShadowTypes.SPRITE;
      }
    }

    private void OnEnable() => Initialize();

    private void OnDestroy()
    {
      // Releases the render texture's GPU resource only if a texture exists and was actually
      // created.
      if (!ShadowCamera || !ShadowCamera.targetTexture || !ShadowCamera.targetTexture.IsCreated())
        return;
      ShadowCamera.targetTexture.Release();
    }
  }
}
