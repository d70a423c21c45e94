using UnityEngine;
using Xunit;

namespace Tests.SpriteText
{
    public class SpriteTextTests
    {
        public SpriteTextTests() { EngineLoop.Reset(); }

        // A 100 px texture at 100 px per unit: 'A' is 20x30 px with its origin 2 px in and
        // advances 25 px, 'B' is 10x30 px and advances 15 px, ' ' has no pixels and advances 10 px.
        private static SpriteTextComponent.SpriteText MakeText(TextAnchor anchor)
        {
            var texture = new Texture2D { width = 100, height = 100 };
            var font = new Font
            {
                lineHeight = 32,
                characterInfo = new[]
                {
                    new CharacterInfo { index = 'A', advance = 25, minX = -2, uvBottomLeft = new Vector2(0f, 0f), uvTopRight = new Vector2(0.2f, 0.3f) },
                    new CharacterInfo { index = 'B', advance = 15, uvBottomLeft = new Vector2(0.2f, 0f), uvTopRight = new Vector2(0.3f, 0.3f) },
                    new CharacterInfo { index = ' ', advance = 10 },
                },
            };
            var text = new GameObject("label").AddComponent<SpriteTextComponent.SpriteText>();
            text.characterSize = 2f;
            text.anchor = anchor;
            text.font = font;
            text.dummyGlyph = Sprite.Create(texture, new Rect(0, 0, 40, 40), new Vector2(0.5f, 0.5f), 100f);
            return text;
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void CentredLineIsLaidOutGlyphByGlyph()
        {
            var text = MakeText(TextAnchor.MiddleCenter);
            text.text = "A B";

            // Width (0.25 + 0.1 + 0.15) * 2 = 1 starts the pen at -0.5; the line is raised by half
            // of 0.32 * 2. The blank is hidden but moves the pen; only drawn glyphs step z.
            Transform t = text.transform;
            AssertNear(new Vector3(-0.5f, 0.32f, 0f), t.GetChild(0).localPosition);
            Assert.False(t.GetChild(1).gameObject.activeSelf);
            AssertNear(new Vector3(0.2f, 0.32f, -0.1f), t.GetChild(2).localPosition);
            Assert.Equal(-0.54f, text.minX, 4);
            Assert.Equal(0.4f, text.maxX, 4);
            Assert.Equal(0.94f, text.totalWidth, 4);

            // A shorter text reuses the first renderer and hides the rest.
            text.text = "B";
            AssertNear(new Vector3(-0.15f, 0.32f, 0f), t.GetChild(0).localPosition);
            Assert.False(t.GetChild(2).gameObject.activeSelf);
        }

        [Fact]
        public void UnknownCharacterTakesTheDummyGlyph()
        {
            var text = MakeText(TextAnchor.LowerRight);
            text.text = "?B";

            // '?' is not in the font: it draws the 40 px dummy and advances 0.4; the line of
            // (0.4 + 0.15) * 2 ends at the anchor and sits a full line height up.
            Transform t = text.transform;
            Assert.Equal(40f, t.GetChild(0).GetComponent<SpriteRenderer>().sprite.rect.width);
            AssertNear(new Vector3(-1.1f, 0.64f, 0f), t.GetChild(0).localPosition);
            AssertNear(new Vector3(-0.3f, 0.64f, -0.1f), t.GetChild(1).localPosition);
        }
    }
}
