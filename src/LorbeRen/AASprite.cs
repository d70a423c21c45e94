/*
 * Drives a SpriteRenderer from a sprite table laid out as directions by frames. On each
 * AnimationUpdate, the animator's angle picks a direction and the component's Time picks a frame.
 * The chosen sprite and flip flag are copied to the main renderer, and also to the shadow renderer
 * when an AAShadow supplies a dynamic sprite shadow. Initialize must run first: it finds the
 * renderers, captures the starting material and color, and turns PlayTime into Duration. A
 * separate colorize-and-outline path swaps in a caller's material and tints it, and ResetComponent
 * or RestoreMaterialAndColor put the captured material and color back.
 */
using UnityEngine;
using System;


namespace LorbeRen
{
	//! @cond INTERNAL_START
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(SpriteRenderer))]
	//! @endcond

	/// <summary>
	/// Это спрайт, который можно анимировать.
	/// </summary>
	public class AASprite : AABase
	{
		[Header("Анимация")]
		[Range(0.01f, 20f)]
		[Tooltip("Длительность анимации в секундах.")]
		public float PlayTime = 1f;

		[Range(-1, 64)]
		[Tooltip("Фиксированный номер кадра, который должен отображаться постоянно (для возобновления анимации задать -1)")]
		public int FIXEDFrame = -1;

		[Tooltip("Использовать кривую для определения номера кадра.")]
		public bool UsePlayCurve;
		[Tooltip("Горизонталь - время в секундах. Вертикаль - нормализованный номер кадра (0=первый .. 1=последний)." +
				 "Обычный режим воспроизведения соответствует прямой линии из точки (0,0) в точку (1,1)")]
		public AnimationCurve PlayCurve;

		[Header("Атлас")]
		[PathToAsset(typeof(Texture2D), Label = "Atlas", Tooltip = "Название атласа. Может включать в себя путь Folder/Folder/../AtlasName. Поиск выполняется в папке Resources.")]
		public string AtlasName;
		[Tooltip("Кол-во пропускаемых спрайтов в начале атласа. Для случаев, когда сначала идут анимации с другим количеством кадров на направление.")]
		public int SkipSprites = 0;
		[Range(1, 72)]
		[Tooltip("Количество направлений (углов поворота)")]
		public int NumDir;
		[Tooltip("Количество кадров в каждом направлении")]
		[Range(1, 64)]
		public int NumFrames = 1;
		[Tooltip("Отметить, если в атласе на первом спрайте объект виден сзади, а затем поворачивается по часовой стрелке.")]
		public bool BackViewFirst;
		[Tooltip("Зеркалировать спрайты для левой половины круга")]
		public bool MirrorSprites = false;
		[Tooltip("Поворачивать объект в обратную сторону. Необходимо, чтобы вращение объекта осуществлялось от вида спереди против часовой стрелки.")]
		public bool ReverseAngle = false;

		[Tooltip("Не изменять значение Order In Layer, заданное в Sprite Renderer, при изменении позиции объекта на поле.")]
		[SerializeField]
		private bool _fixedOrderInLayer = false;
		/// <summary>
		/// Read-only view of the serialized flag, so other code can query it without changing it.
		/// </summary>
		public bool fixedOrderInLayer { get { return _fixedOrderInLayer; } }


		[Header("Материал")]
		[Tooltip("Разрешить подкраску спрайта при действии бафа и получении урона.")]
		public bool AllowColorize = true;
		[Tooltip("Разрешить обводку спрайта при получении урона.")]
		public bool AllowOutline = true;
		private bool _isColorizeAndOutlineMaterialApplied = false;


		//! @cond INTERNAL_START
		private ObjectTypes ObjectType;
		[NonSerialized]
		public SpriteRenderer MainRend;
		[NonSerialized]
		public SpriteRenderer ShadowRend;
		private AAShadow _aash;
		private Material _initialMaterial;
		private Color _initialColor;

		[HeaderAttribute("Служебные данные")]
		[Tooltip("Кол-во тиков в секунду. Задается в AASettings.")]
		[ReadOnlyAttribute]
		public float TPS;


		#region AASprite Sprites Tables
		[HideInInspector] public float Angle;
		[HideInInspector] public float AngleRange;
		/// <summary>
		/// AnimationUpdate reads MainSprites, MainFlipX, ShadowSprites and ShadowFlipX at index
		/// direction * TotalFrames + frame, so each table needs at least TotalDir * TotalFrames
		/// entries in direction-major order.
		/// </summary>
		[HideInInspector] public int TotalDir;
		[HideInInspector] public int TotalFrames;
		[HideInInspector] public Sprite[] MainSprites;
		[HideInInspector] public Sprite[] ShadowSprites;
		[HideInInspector] public bool[] MainFlipX;
		[HideInInspector] public bool[] ShadowFlipX;
		#endregion


		/// <summary>
		/// These caches let AnimationUpdate skip the direction calculation when the angle is
		/// unchanged, and skip renderer writes when neither the sprite nor the flip flag changed.
		/// </summary>
		private float _lastAngle;
		private int _lastDir;
		private Sprite _lastSprite;
		private bool _lastFlipX;


		/// <summary>
		/// Only its RGB matters: ColorizeAndOutline overwrites its alpha straight after copying it.
		/// </summary>
		static Color _zeroColor = Color.clear;
		//! @endcond


		//! @cond INTERNAL_START

		
		public override bool Initialize(AtlasAnimator rootAnimator)
		{
			base.Initialize(rootAnimator);

			if (!SetupRenderersAndShadow())
				return false;

			// Captured after the renderers are found, so ResetComponent and
			// RestoreMaterialAndColor can return to this material and color after a tint.
			_initialMaterial = MainRend.sharedMaterial;
			_initialColor = MainRend.color;

			// Duration is later a divisor in AnimationUpdate; the PlayTime range of at least 0.01
			// keeps it from being set to zero in the inspector.
			Duration = AATime.ToInt(PlayTime);

			if (_aash)
			{
				//аниматор устанавливает Duration сам, но в тексте тени не вызывается Initialize, поэтому через прямой вызов
				_aash.Duration = Duration;
			}

			//устанавливаем слой для динамической тени-спрайта
			if (_aash && _aash.ActualShadowType == ShadowTypes.SPRITE && !_aash.UseFixedSprite)
				ShadowRend.sortingOrder = AATools.GetSortingOrderForAtlas(AtlasName);
			ResetComponent();

			return true;
		}


		public override bool ResetComponent()
		{
			// Before Initialize, _initialMaterial and _initialColor hold nothing captured, so
			// restoring them would blank the renderer.
			if (MainRend && isInitialized)
			{
				MainRend.sharedMaterial = _initialMaterial;
				MainRend.color = _initialColor;
			}
			return base.ResetComponent();
		}


		private bool SetupRenderersAndShadow()
		{
			// Both renderers are cleared first, so a missing renderer or shadow leaves null rather
			// than a reference from an earlier setup.
			MainRend = ShadowRend = null;

			ObjectType = ObjectTypes.COMMON;

			MainRend = GetComponent<SpriteRenderer>();
			if (!MainRend)
				return RaiseError("Sprite Renderer not attached.");

			_aash = GetComponent<AAShadow>();

			if (!_aash)
				return true;

			ObjectType = _aash.ObjectType;
			// ShadowRend is set only for a dynamic sprite shadow, so AnimationUpdate changes
			// shadow sprites only in that case.
			if (_aash.ActualShadowType == ShadowTypes.SPRITE && !_aash.UseFixedSprite)
				ShadowRend = _aash.ShadowRend;
			//! @endcond

			return true;
		}
		

		/// <summary>
		/// Установить материал для подкраски и обводки для основного спрайта. Материал для тени всегда стнадартный.
		/// Если не оба параметра разрешены, то ничего не выполняется.
		/// Если применён - обязателен последующий вызов #ColorizeAndOutline.
		/// </summary>
		public void SetColorizeAndOutlineMaterial(Material mat)
		{
			if (!AllowColorize && !AllowOutline)
				return;

			_isColorizeAndOutlineMaterialApplied = true;
			MainRend.sharedMaterial = mat;
		}

		/// <summary>
		/// Установить новый цвет для MainRend, соблюдая разрешения AllowColorize и AllowOutline.
		/// </summary>
		public void ColorizeAndOutline(Color color)
		{
			if (!AllowColorize && !AllowOutline)
				return;

			// Without a preceding SetColorizeAndOutlineMaterial, the tint would land on the
			// original material, so it is ignored.
			if (!_isColorizeAndOutlineMaterialApplied)
				return;

			Color colcolor = color;

			if (!AllowColorize)
				colcolor = _zeroColor;

			// RGB carries the tint and alpha carries the outline. For example, with color
			// (1,0,0,0.5): if colorize is off, the result is (0,0,0,0.5); if outline is off, it is
			// (1,0,0,0).
			colcolor.a = !AllowOutline ? 0f : color.a;
			MainRend.color = colcolor;
		}


		/// <summary>
		/// Разрешить рисование стандартным материалом и с неокрашенным цветом.
		/// Если не оба параметра разрешены, то ничего не выполняется.
		/// </summary>
		public void RestoreMaterialAndColor()
		{
			if (!AllowColorize && !AllowOutline)
				return;
			MainRend.sharedMaterial = _initialMaterial;
			MainRend.color = _initialColor;
		}

		/// <summary>
		/// Разрешить отображение спрайта.
		/// </summary>
		public override bool Play()
		{
			//! @cond INTERNAL_START
			if (!base.Play()) return false;
			//! @endcond

			Time = LastTime = Animator.StartTimeForComponents;
			MainRend.enabled = true;
			// Cached values are set to impossible values so that the AnimationUpdate call below
			// recomputes the direction and reassigns the sprite.
			_lastAngle = -1f;
			_lastDir = -1;
			_lastSprite = null;
			AnimationUpdate();

			return true;
		}


		/// <summary>
		/// Запрет отображения спрайта.
		/// </summary>
		public override bool Stop()
		{
			// MainRend stays null if Initialize never found a SpriteRenderer.
			if (MainRend)
				MainRend.enabled = false;
			return base.Stop();
		}


		//! @cond INTERNAL_START
		internal override void AnimationUpdate()
		{
			Angle = Animator.angle;

			var currdir = _lastDir;
			if (Angle != _lastAngle)
			{
				currdir = AAMathf.Angle2DirectionUnclamped(Angle, TotalDir);
				_lastDir = currdir;
				_lastAngle = Angle;
			}

			// Integer arithmetic maps time within one cycle to a frame. For example, with Duration
			// 60, TotalFrames 8 and Time 95: 95 % 60 = 35, and 35 * 8 / 60 = 4.
			var currframe = TotalFrames != 1 ? (Time % Duration) * TotalFrames / Duration : 0;

			// For direction 3 and frame 4 with 8 frames per direction, the index is 3 * 8 + 4 =
			// 28.
			var index = currdir * TotalFrames + currframe;

			var newsprite = MainSprites[index];
			var newflipx = MainFlipX[index];

			if (_lastSprite != newsprite || _lastFlipX != newflipx)
			{
				_lastSprite = newsprite;
				_lastFlipX = newflipx;

				MainRend.sprite = newsprite;
				MainRend.flipX = newflipx;

				if (ShadowRend)
				{
					// The shadow uses the same index, so its tables must follow the same layout as
					// the main ones.
					ShadowRend.sprite = ShadowSprites[index];
					ShadowRend.flipX = ShadowFlipX[index];
				}

			}
        }


        //! @endcond
    }

}
