/*
 * One character's sprite, null for blank glyphs, plus its advance in world units.
 */
using UnityEngine;

namespace SpriteTextComponent
{
	public class SpriteGlyph
	{
		public Sprite sprite;
		public float advance;
	}
}
