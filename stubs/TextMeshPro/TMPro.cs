// Replacement for the TextMesh Pro library: text components that hold their text and lay it out plainly, drawing nothing.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSizeMax = 72;
        public int maxVisibleCharacters = 99999;

        /// <summary>
        /// The text laid out on one line per row: each character advances half of fontSizeMax, rows are
        /// fontSizeMax high, from the rect's top-left corner.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var info = new TMP_TextInfo { characterCount = m_text.Length, characterInfo = new TMP_CharacterInfo[m_text.Length] };
                float advance = fontSizeMax * 0.5f, x = 0, top = 0;
                for (int i = 0; i < m_text.Length; i++)
                {
                    char c = m_text[i];
                    float right = c == '\n' ? x : x + advance, bottom = top - fontSizeMax;
                    info.characterInfo[i] = new TMP_CharacterInfo
                    {
                        character = c,
                        topLeft = new Vector3(x, top, 0), topRight = new Vector3(right, top, 0),
                        bottomLeft = new Vector3(x, bottom, 0), bottomRight = new Vector3(right, bottom, 0)
                    };
                    if (c == '\n') { x = 0; top = bottom; }
                    else x = right;
                }
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public Vector3 topLeft, topRight, bottomLeft, bottomRight;
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;

        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();

        /// <summary>The text, cut to characterLimit when a limit is set.</summary>
        public string text
        {
            get => m_Text;
            set => m_Text = m_CharacterLimit > 0 && value != null && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value ?? "";
        }

        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = value; text = m_Text; } }
    }
}
