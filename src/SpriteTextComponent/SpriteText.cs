/*
 * Draws one line of text in world space by giving each character its own child SpriteRenderer, in
 * edit mode as well as play mode. Glyph sprites and advances come from a SpriteFont shared per
 * font and dummy sprite. Init obtains that font and collects existing child renderers,
 * PrepareRenderers adds more when the text outgrows them, and PrintText positions, shows and hides
 * them. Layout setters call PrintText at once, the font and dummy setters call Init first, and the
 * color, material and sorting setters only update renderers that already exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpriteTextComponent
{
	[ExecuteInEditMode]
	public class SpriteText : MonoBehaviour
	{
		[SerializeField] string _text = string.Empty;
		/// <summary>
		/// Null is stored as an empty string, so the length checks in PrintText never see null.
		/// </summary>
		public string text { get { return _text; } set { _text = value == null ? string.Empty : value; PrintText(); } }

		// PLOT 直接计算得出
		public float totalWidth { get; private set; }
		public float minX { get; private set; }
		/// <summary>
		/// PrintText sets these from the bounds of the first and last characters when those have
		/// sprites and leaves them at 0 otherwise; totalWidth is their difference.
		/// </summary>
		public float maxX { get; private set; }

		// 直接计算得出
		SpriteFont _spriteFont;

		// 需调整变量属性分割
		[SerializeField] Vector3 _offset;
		public Vector3 offset { get { return _offset; } set { _offset = value; PrintText(); } }

		// 字母部分。两字母间的 z 预留空隙量，为促进重叠
		[SerializeField] float _zAdvance = -0.1f;
		/// <summary>
		/// Each drawn glyph sits this far along z from the previous drawn one.
		/// </summary>
		public float zSortingStep { get { return _zAdvance; } set { _zAdvance = value; PrintText(); } }

		[SerializeField] float _characterSize = 1.0f;
		public float characterSize { get { return _characterSize; } set { _characterSize = value; PrintText(); } }

		[SerializeField] float _characterSpacing = 1.0f;
		public float characterSpacing { get { return _characterSpacing; } set { _characterSpacing = value; PrintText(); } }

		[SerializeField] float _lineSpacing = 1.0f;
		public float lineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; PrintText(); } }



		[SerializeField] Font _font;
		public Font font { get { return _font; } set { _font = value; Init(); PrintText(); } }

		[SerializeField] Sprite _dummyGlyph;
		public Sprite dummyGlyph { get { return _dummyGlyph; } set { _dummyGlyph = value; Init(); PrintText(); } }

		[SerializeField] TextAnchor _anchor;
		public TextAnchor anchor { get { return _anchor; } set { _anchor = value; PrintText(); } }

		[SerializeField] Color _color = Color.white;
		/// <summary>
		/// This setter and the three below push the value onto existing renderers without a new
		/// layout; renderers created later take it from PrepareRenderers.
		/// </summary>
		public Color color { get { return _color; } set { _color = value; for (int i = 0; i < _renderers.Count; ++i) { _renderers[i].color = _color; } } }

		[SerializeField] Material _material;
		public Material material { get { return _material; } set { _material = value; for (int i = 0; i < _renderers.Count; ++i) { _renderers[i].sharedMaterial = _material; } } }

		[SerializeField] int _sortingLayerID;
		public int sortingLayerID { get { return _sortingLayerID; } set { _sortingLayerID = value; for (int i = 0; i < _renderers.Count; ++i) { _renderers[i].sortingLayerID = _sortingLayerID; } } }

		[SerializeField] int _sortingOrder;
		public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; for (int i = 0; i < _renderers.Count; ++i) { _renderers[i].sortingOrder = _sortingOrder; } } }




		// consts
		const string _const_goNamePrefix = "SpriteText_char";

		// Core
		bool _isInitialized;
		List<SpriteRenderer> _renderers = new List<SpriteRenderer>();

		void OnEnable()
		{
			// Only the first enable builds the font and lays out the text; later enables keep the
			// current layout.
			if (!_isInitialized)
			{
				Init();  // 首次执行
				PrintText();  // 若初始化则文本变化
			}
		}

		// 在 Editor 中关闭 game object 即等同于 destory。
		void OnDestroy()
		{
			if (_renderers != null)
			{
				for (int i = 0; i < _renderers.Count; ++i)
				{
					SpriteRenderer sp = _renderers[i];
					if (sp)
					{
						// Removes the hidden per-character children this component created or
						// collected.
						Destroy(sp.gameObject);
					}
				}
			}
		}

		// 遍历所有子项，找到所有以 const 开（非递归）的 child 对象，将其加入 list
		// 然后检查多余的处理，根据现有 Text 长的情况将多余项目隐藏，如此避免不必要的计算 Mesh 而影响性能。
		void Init()
		{
			// Create returns null when the font or dummy sprite is missing; PrintText then logs an
			// error and hides every renderer.
			_spriteFont = SpriteFont.Create(_font, _dummyGlyph, _text);
			_renderers.Clear();
			// Iterating a Transform visits only direct children; those whose names start with the
			// prefix and that have a SpriteRenderer are reused.
			foreach (Transform ch in transform)
			{
				if (ch.name.StartsWith(_const_goNamePrefix))
				{
					var sp = ch.GetComponent<SpriteRenderer>();
					if (sp)
					{
						_renderers.Add(sp);
					}
				}
			}
			_isInitialized = true;
		}

		// SpriteText 的一个自动分配工具。三步：判断 renderers; 计算个数，得出差异量；创建新renderers。
		void PrepareRenderers()
		{
			if (!_isInitialized)
			{
				Init();
			}
			// how many renderers need to be generated
			int count = _text.Length - _renderers.Count;            
			for (int i = 0; i < count; ++i)
			{
				// Names carry the running renderer count, so Init can recognize them by prefix.
				GameObject go = new GameObject(_const_goNamePrefix + _renderers.Count);
				// Hidden from the hierarchy and kept out of saved scenes and builds.
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
				go.transform.parent = transform;
				SpriteRenderer spriteRender = go.AddComponent<SpriteRenderer>();
				spriteRender.color = _color;
				spriteRender.sharedMaterial = _material;
				spriteRender.sortingLayerID = _sortingLayerID;
				spriteRender.sortingOrder = _sortingOrder;
				_renderers.Add(spriteRender);
			}
		}
                
        void PrintText()
        {
            if (!_isInitialized)
            {
                Init();
            }
            if (_text.Length > _renderers.Count)
            {
                PrepareRenderers();
            }
            int charIndex = 0;
            minX = 0;
            maxX = 0;
            totalWidth = 0;
            if (_spriteFont != null)
            {
                float lineWidth = 0.0f;
                SpriteGlyph[] glyphSprites = new SpriteGlyph[_text.Length];
                for (int i = 0; i < _text.Length; ++i)
                {
                    // get the sprite of the current char
                    var charSprite = _spriteFont.GetGlyph(_text[i], true);
                    glyphSprites[i] = charSprite;
                    // lineWidth leaves out characterSpacing, while the placement loop below
                    // multiplies by it.
                    lineWidth += charSprite.advance * _characterSize;
                }

                // 安排行位置
                float totalWidthOffset = 0.0f;
                // Example with MiddleCenter and a line width of 4: the offset is -2, which centers
                // the line on the origin; left anchors keep 0.
                switch (_anchor) {
                    case TextAnchor.UpperCenter:
                    case TextAnchor.MiddleCenter:
                    case TextAnchor.LowerCenter:
                        totalWidthOffset = -lineWidth / 2;
                        break;
                    case TextAnchor.UpperRight:
                    case TextAnchor.MiddleRight:
                    case TextAnchor.LowerRight:
                        totalWidthOffset = -lineWidth;
                        break;
                }

                // locate the row position according to the current alignments
                float totalHeightOffset = 0.0f;
                // Example with lineHeight 0.32, lineSpacing 1 and characterSize 2: lower anchors
                // shift up by 0.64, middle anchors by 0.32, and upper anchors not at all.
                switch (_anchor) {
                    case TextAnchor.MiddleLeft:
                    case TextAnchor.MiddleCenter:
                    case TextAnchor.MiddleRight:
                        totalHeightOffset = _spriteFont.lineHeight * _lineSpacing * _characterSize / 2;
                        break;
                    case TextAnchor.LowerLeft:
                    case TextAnchor.LowerCenter:
                    case TextAnchor.LowerRight:
                        totalHeightOffset = _spriteFont.lineHeight * _lineSpacing * _characterSize;
                        break;
                }

                // 部件主板位置
                Vector3 basePosition = new Vector3(totalWidthOffset + _offset.x * _characterSize, totalHeightOffset + _offset.y * _characterSize, _offset.z);

                // The pen starts at the anchor offsets plus _offset, whose x and y are scaled by
                // characterSize and whose z is not.
                for (; charIndex < _text.Length; ++charIndex)
                {
                    SpriteRenderer spriteRenderer = _renderers[charIndex];
                    var spriteInfo = glyphSprites[charIndex];
                    // A glyph without a sprite hides its renderer but still advances the pen
                    // below, which keeps spaces wide.
                    if (spriteInfo.sprite)
                    {
                        spriteRenderer.sprite = spriteInfo.sprite;
                        spriteRenderer.transform.localPosition = basePosition;
                        basePosition.z += _zAdvance;  // 重叠样式
                        spriteRenderer.transform.localScale = new Vector3(_characterSize, _characterSize);
                        spriteRenderer.gameObject.SetActive(true);

                        // 部件宽度自适应
                        if (charIndex == 0)
                        {
                            // Sprite bounds are in sprite-local units, so they are scaled by
                            // characterSize and shifted by the pen x.
                            minX = spriteRenderer.sprite.bounds.min.x * _characterSize + basePosition.x;
                        }
                        if (charIndex == _text.Length - 1)
                        {
                            maxX = spriteRenderer.sprite.bounds.max.x * _characterSize + basePosition.x;
                        }
                    }
                    else
                    {
                        spriteRenderer.gameObject.SetActive(false);
                    }
                    
                    // The pen moves by the glyph advance scaled by both characterSize and
                    // characterSpacing.
                    basePosition.x += spriteInfo.advance * _characterSize * _characterSpacing;
                }
                totalWidth = maxX - minX;
            }
            else
            {
                Debug.LogError("SpriteFont is null");
            }
            // Hides renderers beyond the text length; when the font is null, charIndex is still 0,
            // so every renderer is hidden.
            for (; charIndex < _renderers.Count; ++charIndex)
            {
                _renderers[charIndex].gameObject.SetActive(false);
            }
        }
    }
}
