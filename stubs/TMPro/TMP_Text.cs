// Stand-in for TextMesh Pro's text components (TMPro namespace; the real package can't be had here).
// The text is kept and laid out into lines (rich-text tags removed, word wrap at an average glyph width of
// half the font size across the RectTransform's width) so textInfo answers line and character counts;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public partial struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
    }

    public partial struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int firstVisibleCharacterIndex;
        public int lastCharacterIndex;
        public int lastVisibleCharacterIndex;
    }

    /// <summary>The layout of the last text: characters (tags removed) and lines.</summary>
    public partial class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;
        [SerializeField]
        protected float m_fontSize = 36f;
        [SerializeField]
        protected bool m_enableWordWrapping = true;
        [SerializeField]
        protected int m_maxVisibleCharacters = 99999;
        [SerializeField]
        protected bool m_isRichText = true;

        [NonSerialized]
        private TMP_TextInfo m_textInfo;
        [NonSerialized]
        private bool m_layoutDirty = true;
        private string m_parsedText = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                m_layoutDirty = true;
            }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }

        /// <summary>The layout of the current text (computed when the text or the size changed).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                // Reading textInfo lays the text out again whenever it has changed. In TextMesh
                // Pro, textInfo is filled only when the mesh is regenerated (or ForceMeshUpdate is
                // called), so a read right after setting text can still show the old layout.
                if (m_textInfo == null || m_layoutDirty)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText()
        {
            if (m_layoutDirty)
            {
                ForceMeshUpdate();
            }
            return m_parsedText;
        }

        /// <summary>Lays the text out again (no mesh is built here).</summary>
        public void ForceMeshUpdate()
        {
            m_layoutDirty = false;
            if (m_textInfo == null)
            {
                m_textInfo = new TMP_TextInfo(this);
            }
            m_parsedText = m_isRichText ? StripTags(m_text ?? string.Empty) : (m_text ?? string.Empty);
            Layout(m_parsedText, CharactersPerLine(), m_textInfo);
        }

        public override void SetAllDirty()
        {
            base.SetAllDirty();
            m_layoutDirty = true;
        }

        public override void SetLayoutDirty()
        {
            m_layoutDirty = true;
        }

        private int CharactersPerLine()
        {
            if (!m_enableWordWrapping)
            {
                return int.MaxValue;
            }
            RectTransform rect = transform as RectTransform;
            float width = rect == null ? 0f : rect.rect.width;
            // TextMesh Pro measures each character's advance from its font asset. This fixed
            // average can therefore break lines at other places than the real component would.
            float glyph = Mathf.Max(1f, m_fontSize * 0.5f);
            return width <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt(width / glyph));
        }

        private static string StripTags(string source)
        {
            StringBuilder result = new StringBuilder(source.Length);
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(source.Substring(i + 1, close - i - 1)))
                    {
                        i = close + 1;
                        continue;
                    }
                }
                result.Append(c);
                i++;
            }
            return result.ToString();
        }

        private static bool IsTag(string inner)
        {
            if (inner.Length == 0 || inner.IndexOf('<') >= 0)
            {
                return false;
            }
            char first = inner[0] == '/' ? (inner.Length > 1 ? inner[1] : ' ') : inner[0];
            // Any bracketed word that starts with a letter or '#' (optionally after '/') counts as
            // a tag here, so "<foo>" is removed. TextMesh Pro removes only tags it recognizes and
            // shows other bracketed text as it is.
            return char.IsLetter(first) || first == '#';
        }

        private static void Layout(string parsed, int perLine, TMP_TextInfo info)
        {
            List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>(parsed.Length);
            List<TMP_LineInfo> lines = new List<TMP_LineInfo>();
            int lineStart = 0;
            int index = 0;
            int spaces = 0;
            int words = 0;
            bool inWord = false;
            while (index <= parsed.Length)
            {
                int lineEnd = NextBreak(parsed, lineStart, perLine);
                if (parsed.Length == 0)
                {
                    break;
                }
                TMP_LineInfo line = new TMP_LineInfo();
                line.firstCharacterIndex = lineStart;
                line.lastCharacterIndex = Math.Max(lineStart, lineEnd - 1);
                line.characterCount = lineEnd - lineStart;
                line.firstVisibleCharacterIndex = -1;
                line.lastVisibleCharacterIndex = -1;
                for (int i = lineStart; i < lineEnd; i++)
                {
                    char c = parsed[i];
                    bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                    characters.Add(new TMP_CharacterInfo { character = c, index = i, lineNumber = lines.Count, isVisible = visible });
                    if (visible)
                    {
                        line.visibleCharacterCount++;
                        if (line.firstVisibleCharacterIndex < 0) line.firstVisibleCharacterIndex = i;
                        line.lastVisibleCharacterIndex = i;
                        if (!inWord) words++;
                        inWord = true;
                    }
                    else
                    {
                        if (c == ' ') spaces++;
                        inWord = false;
                    }
                }
                lines.Add(line);
                if (lineEnd >= parsed.Length)
                {
                    break;
                }
                lineStart = lineEnd;
                index = lineEnd;
            }
            info.characterInfo = characters.ToArray();
            info.characterCount = characters.Count;
            info.lineInfo = lines.ToArray();
            info.lineCount = lines.Count;
            info.spaceCount = spaces;
            info.wordCount = words;
        }

        /// <summary>The index after the last character of the line starting at start (a newline ends a line; long lines wrap at a space).</summary>
        private static int NextBreak(string text, int start, int perLine)
        {
            int limit = perLine == int.MaxValue ? text.Length : Math.Min(text.Length, start + perLine);
            for (int i = start; i < limit; i++)
            {
                if (text[i] == '\n')
                {
                    return i + 1;
                }
            }
            if (limit >= text.Length)
            {
                return text.Length;
            }
            for (int i = limit; i > start; i--)
            {
                if (text[i] == ' ')
                {
                    return i + 1;
                }
            }
            return limit;
        }
    }

    /// <summary>TextMesh Pro text in the UI.</summary>
    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
