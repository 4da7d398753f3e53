// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, Shadow, Outline, CanvasScaler): values kept, cross-fades timed, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        [NonSerialized] private CanvasRenderer m_CanvasRenderer;

        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultUI != null ? s_DefaultUI : (s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }); }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; SetMaterialDirty(); }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// These three do nothing in this stub, so nothing is queued for rebuild; in Unity they
        /// register the graphic for a layout or graphic rebuild on the canvas.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        /// <summary>Tweens the CanvasRenderer's colour (not `color`) over the duration, as the engine does.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
            // Here a tween starts even when the current colour already equals the target; Unity
            // instead stops any running tween and returns in that case.
            var current = canvasRenderer.GetColor();
            if (!useRGB) targetColor = new Color(current.r, current.g, current.b, targetColor.a);
            canvasRenderer.StartTween(false, 0f, targetColor, duration, ignoreTimeScale, useAlpha);
        }

        /// <summary>Tweens the CanvasRenderer's alpha (not `color.a`) over the duration, as the engine does.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (canvasRenderer == null) return;
            canvasRenderer.StartTween(true, alpha, Color.white, duration, ignoreTimeScale, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetAllDirty();
            }
        }
    }

    [Serializable]
    public partial class FontData
    {
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public bool bestFit;
        public int minSize = 10;
        public int maxSize = 40;
        public TextAnchor alignment;
        public bool alignByGeometry;
        public bool richText = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public float lineSpacing = 1f;

        public static FontData defaultFontData
        {
            get { return new FontData(); }
        }
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] private FontData m_FontData = FontData.defaultFontData;
        [SerializeField] protected string m_Text = string.Empty;

        [NonSerialized] private TextGenerator m_TextCache;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TextAnchor alignment { get { return m_FontData.alignment; } set { m_FontData.alignment = value; SetVerticesDirty(); } }

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public float pixelsPerUnit
        {
            // This always uses the canvas scale factor (1 with no canvas); Unity does so only for
            // a missing or dynamic font, and otherwise divides the font's own size by fontSize.
            get
            {
                var c = canvas;
                return c != null ? c.scaleFactor : 1f;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var s = new TextGenerationSettings();
            s.generationExtents = extents;
            s.font = m_FontData.font;
            s.fontSize = m_FontData.fontSize;
            s.fontStyle = m_FontData.fontStyle;
            s.textAnchor = m_FontData.alignment;
            s.alignByGeometry = m_FontData.alignByGeometry;
            s.richText = m_FontData.richText;
            s.lineSpacing = m_FontData.lineSpacing;
            s.resizeTextForBestFit = m_FontData.bestFit;
            s.resizeTextMinSize = m_FontData.minSize;
            s.resizeTextMaxSize = m_FontData.maxSize;
            s.horizontalOverflow = m_FontData.horizontalOverflow;
            s.verticalOverflow = m_FontData.verticalOverflow;
            s.color = color;
            s.scaleFactor = pixelsPerUnit;
            s.updateBounds = false;
            s.generateOutOfBounds = true;
            var rt = rectTransform;
            s.pivot = rt != null ? rt.pivot : new Vector2(0.5f, 0.5f);
            return s;
        }

        public virtual float minWidth
        {
            get { return 0f; }
        }

        public virtual float minHeight
        {
            get { return 0f; }
        }

    }

    public abstract partial class BaseMeshEffect : UIBehaviour
    {
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        /// <summary>
        /// The setter only stores the colour; in Unity it also marks the target graphic's vertices
        /// dirty.
        /// </summary>
        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
    }

    public partial class Outline : Shadow
    {
    }

    /// <summary>Computes the canvas scale factor from the screen size as the engine's scaler does, and writes it to the Canvas.</summary>
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Handle(); } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; Handle(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            var c = GetComponent<Canvas>();
            if (c == null || !c.isRootCanvas) return;
            float factor = m_ScaleFactor;
            // Only ScaleWithScreenSize is computed. ConstantPhysicalSize falls back to the stored
            // scale factor, whereas Unity derives that mode's factor from the screen DPI.
            // World-space canvases are not treated apart as they are in Unity.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0f && m_ReferenceResolution.y > 0f)
            {
                float sw = Screen.width, sh = Screen.height;
                float rw = sw / m_ReferenceResolution.x, rh = sh / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand:
                        factor = Math.Min(rw, rh);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Math.Max(rw, rh);
                        break;
                    default:
                        if (rw > 0f && rh > 0f)
                        {
                            float lw = (float)Math.Log(rw, 2), lh = (float)Math.Log(rh, 2);
                            factor = (float)Math.Pow(2, lw + (lh - lw) * m_MatchWidthOrHeight);
                        }
                        break;
                }
            }
            c.scaleFactor = factor;
            c.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }
}
