// Stand-in for the engine's text types (UnityEngine Font, TextGenerator, TextGenerationSettings, TextAnchor...): a monospace estimate of text layout, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public sealed partial class Font : Object
    {
        public Font()
        {
            name = string.Empty;
        }
    }

    public partial struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    /// <summary>
    /// Text layout by a monospace estimate: each character is half the font size wide (rich-text tags
    /// count for nothing), lines wrap at the extents' width when wrapping is on.
    /// </summary>
    public sealed partial class TextGenerator
    {
        private readonly List<string> lines = new List<string>();

        public TextGenerator()
        {
        }

        public int lineCount
        {
            get { return lines.Count; }
        }

        public int characterCount { get; private set; }

        public Rect rectExtents { get; private set; }

        private static float CharWidth(TextGenerationSettings settings)
        {
            float size = settings.fontSize > 0 ? settings.fontSize : 14;
            return size * 0.5f * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
        }

        private static float LineHeight(TextGenerationSettings settings)
        {
            float size = settings.fontSize > 0 ? settings.fontSize : 14;
            return size * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f) * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
        }

        private static string StripTags(string text, bool richText)
        {
            if (!richText || text == null || text.IndexOf('<') < 0)
            {
                return text ?? string.Empty;
            }
            var sb = new System.Text.StringBuilder();
            bool inTag = false;
            foreach (char c in text)
            {
                // Everything between any '<' and the next '>' is dropped here. Unity's rich text
                // removes only the tags it recognizes and shows any other text in brackets as
                // typed.
                if (c == '<') inTag = true;
                else if (c == '>' && inTag) inTag = false;
                else if (!inTag) sb.Append(c);
            }
            return sb.ToString();
        }

        private static List<string> Layout(string text, TextGenerationSettings settings)
        {
            var result = new List<string>();
            string plain = StripTags(text, settings.richText);
            float charWidth = CharWidth(settings);
            int maxChars = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f
                ? Math.Max(1, (int)(settings.generationExtents.x / charWidth))
                : int.MaxValue;
            foreach (var paragraph in plain.Replace("\r\n", "\n").Split('\n'))
            {
                if (paragraph.Length <= maxChars)
                {
                    result.Add(paragraph);
                    continue;
                }
                var line = new System.Text.StringBuilder();
                foreach (var word in paragraph.Split(' '))
                {
                    string w = word;
                    int extra = line.Length > 0 ? 1 : 0;
                    if (line.Length + extra + w.Length > maxChars && line.Length > 0)
                    {
                        result.Add(line.ToString());
                        line.Clear();
                        extra = 0;
                    }
                    while (w.Length > maxChars)
                    {
                        result.Add(w.Substring(0, maxChars));
                        w = w.Substring(maxChars);
                    }
                    if (line.Length > 0) line.Append(' ');
                    line.Append(w);
                }
                result.Add(line.ToString());
            }
            return result;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            lines.Clear();
            lines.AddRange(Layout(str, settings));
            characterCount = (str ?? string.Empty).Length + 1;
            float w = 0f;
            foreach (var l in lines) w = Math.Max(w, l.Length * CharWidth(settings));
            // Here the rectangle always starts at the origin, and the text keeps every line.
            // textAnchor, pivot, verticalOverflow and best fit are not applied, whereas Unity
            // places the text by anchor and pivot. With Truncate, Unity drops lines past the
            // extents' height, and with resizeTextForBestFit it picks a size between the minimum
            // and maximum.
            rectExtents = new Rect(0f, 0f, w, lines.Count * LineHeight(settings));
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float w = 0f;
            foreach (var l in Layout(str, settings)) w = Math.Max(w, l.Length * CharWidth(settings));
            return w;
        }
    }
}
