// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, Shadow, Outline, Mask, CanvasScaler): values kept, cross-fades timed, nothing drawn.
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
        [SerializeField] private bool m_RaycastTarget = true;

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

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public int depth
        {
            get { return -1; }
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

        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && raycastTarget;
        }

        /// <summary>Tweens the CanvasRenderer's colour (not `color`) over the duration, as the engine does.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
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

    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }

        public bool isMaskingGraphic { get; set; }

    }

    public partial class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;

        private Sprite m_OverrideSprite;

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

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; SetAllDirty(); }
        }

        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        public bool useSpriteMesh { get { return m_UseSpriteMesh; } set { m_UseSpriteMesh = value; } }
        public float pixelsPerUnitMultiplier { get { return m_PixelsPerUnitMultiplier; } set { m_PixelsPerUnitMultiplier = Math.Max(0.01f, value); } }
        public float alphaHitTestMinimumThreshold { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public bool hasBorder
        {
            get
            {
                var s = overrideSprite;
                return s != null && s.border.sqrMagnitude > 0f;
            }
        }

        public float pixelsPerUnit
        {
            get
            {
                var s = overrideSprite;
                float spritePpu = s != null ? s.pixelsPerUnit : 100f;
                var c = canvas;
                float refPpu = c != null ? c.referencePixelsPerUnit : 100f;
                return spritePpu / refPpu;
            }
        }

        public override Texture mainTexture
        {
            get
            {
                var s = overrideSprite;
                if (s != null && s.texture != null) return s.texture;
                return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : Texture2D.whiteTexture;
            }
        }

        public float preferredWidth
        {
            get
            {
                var s = overrideSprite;
                return s != null ? s.rect.width / pixelsPerUnit : 0f;
            }
        }

        public float preferredHeight
        {
            get
            {
                var s = overrideSprite;
                return s != null ? s.rect.height / pixelsPerUnit : 0f;
            }
        }

    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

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

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : Texture2D.whiteTexture;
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
        [NonSerialized] private TextGenerator m_TextCacheForLayout;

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

        public Font font { get { return m_FontData.font; } set { m_FontData.font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontData.fontSize; } set { m_FontData.fontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get { return m_FontData.fontStyle; } set { m_FontData.fontStyle = value; SetAllDirty(); } }
        public TextAnchor alignment { get { return m_FontData.alignment; } set { m_FontData.alignment = value; SetVerticesDirty(); } }
        public bool alignByGeometry { get { return m_FontData.alignByGeometry; } set { m_FontData.alignByGeometry = value; } }
        public bool supportRichText { get { return m_FontData.richText; } set { m_FontData.richText = value; SetAllDirty(); } }
        public bool resizeTextForBestFit { get { return m_FontData.bestFit; } set { m_FontData.bestFit = value; SetAllDirty(); } }
        public int resizeTextMinSize { get { return m_FontData.minSize; } set { m_FontData.minSize = value; } }
        public int resizeTextMaxSize { get { return m_FontData.maxSize; } set { m_FontData.maxSize = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_FontData.horizontalOverflow; } set { m_FontData.horizontalOverflow = value; SetAllDirty(); } }
        public VerticalWrapMode verticalOverflow { get { return m_FontData.verticalOverflow; } set { m_FontData.verticalOverflow = value; SetAllDirty(); } }
        public float lineSpacing { get { return m_FontData.lineSpacing; } set { m_FontData.lineSpacing = value; SetAllDirty(); } }

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public float pixelsPerUnit
        {
            get
            {
                var c = canvas;
                return c != null ? c.scaleFactor : 1f;
            }
        }

        public override Texture mainTexture
        {
            get { return font != null && font.material != null ? font.material.mainTexture : Texture2D.whiteTexture; }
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

        public virtual float preferredWidth
        {
            get
            {
                var settings = GetGenerationSettings(Vector2.zero);
                return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, settings) / pixelsPerUnit;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                var settings = GetGenerationSettings(new Vector2(rt != null ? rt.rect.width : 0f, 0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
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
        [NonSerialized] private Graphic m_Graphic;

        protected Graphic graphic
        {
            get { return m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>()); }
        }
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                float x = Math.Max(-600f, Math.Min(600f, value.x));
                float y = Math.Max(-600f, Math.Min(600f, value.y));
                m_EffectDistance = new Vector2(x, y);
            }
        }

        public bool useGraphicAlpha { get { return m_UseGraphicAlpha; } set { m_UseGraphicAlpha = value; } }
    }

    public partial class Outline : Shadow
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;
        [NonSerialized] private Graphic m_Graphic;

        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Graphic graphic
        {
            get { return m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>()); }
        }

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

        public enum Unit
        {
            Centimeters = 0,
            Millimeters = 1,
            Inches = 2,
            Points = 3,
            Picas = 4
        }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private float m_MatchWidthOrHeight;
        [SerializeField] private Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] private float m_FallbackScreenDPI = 96f;
        [SerializeField] private float m_DefaultSpriteDPI = 96f;
        [SerializeField] private float m_DynamicPixelsPerUnit = 1f;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Handle(); } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; Handle(); } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Math.Max(0.01f, value); Handle(); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Handle(); } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; Handle(); } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; Handle(); } }
        public Unit physicalUnit { get { return m_PhysicalUnit; } set { m_PhysicalUnit = value; } }
        public float fallbackScreenDPI { get { return m_FallbackScreenDPI; } set { m_FallbackScreenDPI = value; } }
        public float defaultSpriteDPI { get { return m_DefaultSpriteDPI; } set { m_DefaultSpriteDPI = value; } }
        public float dynamicPixelsPerUnit { get { return m_DynamicPixelsPerUnit; } set { m_DynamicPixelsPerUnit = value; } }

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
