/*
 * Turns a Unity Font's character table into per-character Sprites cut from the dummy sprite's
 * texture. One instance is cached per font and dummy sprite pair in a static list. Create returns
 * the cached instance when the pair is already known and only adds the requested glyphs, while
 * ForgetFont drops a pair from the cache. Glyphs are built lazily, either from a string up front
 * or one code at a time through GetGlyph with autoCreate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpriteTextComponent
{
	public class SpriteFont
	{
		// 分割 SpriteText 类

		static List<SpriteFont> _spriteFonts = new List<SpriteFont>();

		private CharacterInfo[] _charInfo;
		private Vector2 _textureSize;

		private SpriteFont()
		{
		}

		// 变量及属性分割
		public Font font { get; private set; }
		public float lineHeight { get; private set; }
		// 每个角色的 Sprite 及 Advance 数据是分开存储的。
		// 这便于添加不重复的 Font 实例。此外，该设计也有利未来在编辑器上还可以做成一个自动收集 Text Mesh 组件字符的功能。
		public Dictionary<int, SpriteGlyph> glyphs { get; private set; }

		public Texture2D texture { get { return dummyGlyph.sprite.texture; } }
		public float pixelsPerUnit { get { return dummyGlyph.sprite.pixelsPerUnit; } }

		public SpriteGlyph dummyGlyph { get; private set; }

		public Sprite dummySprite { get; private set; }

		// 接受 Dummy Sprite 作参数的原因：
		// 下面方法需要利用 Dummy Sprite 来生成实际的角色 Sprite 。
		// 有些字体资源（例如，由 NGUI 提供的字体实例）其 texture 平时是不会被导入的（而是使用一个中转atlas），
		// 这样的话，就需要通过编辑器选择 Sprite 并覆盖众多字体中的一个，所以需要这一步工具搜索现有的实例。
		// 这些做了大量工作，所以这有利于直接生成一个 Sprite Font 并传递给 SpriteText 组件，而不是那么直观的先生成 SpriteText 然后再检查 SpriteFont。
		// 如果需要的话，“dummy” 就是它自己，这个一个已存在 Sprite，可以是白色那种通过填充实现的特定大小的方形。
		public static SpriteFont Create(Font font, Sprite dummySprite, string requiredGlyphs = null)
		{
			if (!font || !dummySprite)
			{
				return null;
			}
			SpriteFont sfont;
			int fontIndex = FindFontIndex(font, dummySprite);
			if (fontIndex >= 0)
			{
				sfont = _spriteFonts[fontIndex];
				sfont.AddSpriteGlyphs(requiredGlyphs);
				return sfont;
			}
			sfont = new SpriteFont();
			sfont.font = font;
			sfont.dummySprite = dummySprite;
			// Font line height in pixels divided by pixels per unit; for example, 32 / 100 gives
			// 0.32 world units.
			sfont.lineHeight = ((float)font.lineHeight) / dummySprite.pixelsPerUnit; // Unity 根据 Font Inspector 里的 size 属性重新设计了 lineHeight 属性，使得看上去较为直观。

			// The dummy glyph pivots at its top-left corner, and its advance is its own width, so
			// it can stand in for any unknown character.
			var spriteDummyGlyph = Sprite.Create(dummySprite.texture, dummySprite.rect, Vector2.up, dummySprite.pixelsPerUnit, 0, SpriteMeshType.FullRect);
			sfont.dummyGlyph = new SpriteGlyph() { sprite = spriteDummyGlyph, advance = spriteDummyGlyph.bounds.size.x };
			// Character UVs are scaled by this size, so the font's UV coordinates are read against
			// the dummy sprite's texture.
			sfont._textureSize = new Vector2(dummySprite.texture.width, dummySprite.texture.height);
			sfont.glyphs = new Dictionary<int, SpriteGlyph>();
			sfont._charInfo = font.characterInfo;
			sfont.AddSpriteGlyphs(requiredGlyphs);
			_spriteFonts.Add(sfont);

			return sfont;
		}

		private static int FindFontIndex(Font font, Sprite dummySprite)
		{
			// Linear search of the shared cache; entries stay there until ForgetFont removes them.
			for (int i = 0; i < _spriteFonts.Count; ++i)
			{
				var sfont = _spriteFonts[i];
				if (sfont.font == font && sfont.dummySprite == dummySprite)
				{
					return i;
				}
			}
			return -1;
		}

		public static void ForgetFont(Font font, Sprite dummySprite)
		{
			if (!font || !dummySprite)
			{
				return;
			}
			int fontIndex = FindFontIndex(font, dummySprite);
			if (fontIndex >= 0)
			{
				_spriteFonts.RemoveAt(fontIndex);
			}
		}

		// 对指定字符中没有定义的 Glyph 进行添加。
		public void AddSpriteGlyphs(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				var unicode = (int)str[i];
				AddSpriteGlyph(unicode);
			}
		}
		// 对指定 Unicode 码的字符 Glyph 进行添加。
		public void AddSpriteGlyph(int unicode)
		{
			if (glyphs.ContainsKey(unicode))
			{
				return;
			}
			// Linear search of the font's character table; a code the font lacks maps to the dummy
			// glyph and is cached that way.
			int index = Array.FindIndex(_charInfo, x => x.index == unicode);
			if (index < 0)
			{
				glyphs.Add(unicode, dummyGlyph);
				return;
			}
			Sprite charSprite = null;
			var uvSize = _charInfo[index].uvTopRight - _charInfo[index].uvBottomLeft;
			// A zero UV size, as for a space, leaves the sprite null but keeps the advance, so the
			// character takes up room but draws nothing.
			if (uvSize != Vector2.zero)
			{
				Vector2 pos = _charInfo[index].uvBottomLeft;
				pos.Scale(_textureSize);
				uvSize.Scale(_textureSize);
				var rect = new Rect(pos, uvSize);
				// Normalized pivot that sets the glyph origin: with minX -2 and a rect 20 pixels
				// wide, the pivot x is 0.1.
				var pivot = new Vector2(-_charInfo[index].minX / uvSize.x, -_charInfo[index].minY / uvSize.y);
                charSprite = Sprite.Create(this.texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.FullRect);
				// 更多关于创建 A Sprite 的信息，请查看 http://docs.unity3d.com/Documentation/ScriptReference/Sprite.Create.html。
				// 当字符 Sprite 无法在 merged texture 中获得合并支持时，将看不清楚；因此进行了各种调谐。
			}
			// The advance is converted from pixels to world units the same way as lineHeight.
			SpriteGlyph glyph = new SpriteGlyph()
			{
				sprite = charSprite,
				advance = _charInfo[index].advance / pixelsPerUnit,
			};
			glyphs.Add(unicode, glyph);
		}

		// -------------------------------------
		// Get
		// -------------------------------------

		public SpriteGlyph GetGlyph(int unicode, bool autoCreate = false)
		{
			SpriteGlyph glyph;
			if (glyphs.TryGetValue(unicode, out glyph))
			{
				return glyph;
			}
			else
			{
				if (autoCreate)
				{
					AddSpriteGlyph(unicode);
					if (glyphs.ContainsKey(unicode))
					{
						return glyphs[unicode];
					}
				}
			}
			// Codes not yet cached come back as the dummy glyph when autoCreate is false.
			return dummyGlyph;
		}
	}
}
