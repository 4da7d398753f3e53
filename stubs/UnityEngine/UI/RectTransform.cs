// Stand-in for the engine's RectTransform members, Canvas, CanvasGroup and CanvasRenderer (UnityEngine): anchors, pivot and size computed from the parent rect; nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class RectTransform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        private Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        /// <summary>The point of the parent rect the anchored position is measured from (in the parent's local space).</summary>
        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var lp = localPosition;
                var r = AnchorReference;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                var r = AnchorReference;
                var lp = localPosition;
                localPosition = new Vector3(r.x + value.x, r.y + value.y, lp.z);
            }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set
            {
                var keep = anchoredPosition;
                m_Pivot = value;
                anchoredPosition = keep;
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        /// <summary>The rect in local space: its size is the parent's size times the anchor span plus sizeDelta; the pivot sits at the origin.</summary>
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                var current = offsetMin;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                var a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - offset.x, m_SizeDelta.y - offset.y);
                anchoredPosition = new Vector2(a.x + offset.x * (1f - m_Pivot.x), a.y + offset.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                var current = offsetMax;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                var a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + offset.x, m_SizeDelta.y + offset.y);
                anchoredPosition = new Vector2(a.x + offset.x * m_Pivot.x, a.y + offset.y * m_Pivot.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public static event WillRenderCanvases willRenderCanvases;

        public delegate void WillRenderCanvases();

        private int sortingLayerIDField;

        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        /// <summary>Set by a CanvasScaler on this object; 1 otherwise.</summary>
        public float scaleFactor { get; set; } = 1f;

        public int sortingLayerID
        {
            get { return sortingLayerIDField; }
            set { sortingLayerIDField = value; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerIDField); }
            set { sortingLayerIDField = SortingLayer.NameToID(value); }
        }

        public bool isRootCanvas
        {
            get
            {
                var p = transform.parent;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        /// <summary>
        /// Only raises willRenderCanvases; in Unity this also brings the canvases' rendering up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            var h = willRenderCanvases;
            if (h != null) h();
        }

    }

    /// <summary>Alpha, interactable and raycast blocking for a subtree (read by Selectable.IsInteractable).</summary>
    public sealed partial class CanvasGroup : Behaviour
    {
        private float alphaField = 1f;

        public float alpha
        {
            get { return alphaField; }
            set { alphaField = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

    }

    /// <summary>Keeps the alpha and colour a Graphic gives it; CrossFade tweens are evaluated against the clock when read.</summary>
    public sealed partial class CanvasRenderer : Component
    {
        private float alphaField = 1f;
        private Color colorField = Color.white;
        [NonSerialized] private float tweenStart;
        [NonSerialized] private float tweenDuration;
        [NonSerialized] private bool tweenUnscaled;
        [NonSerialized] private bool alphaTween;
        [NonSerialized] private float alphaFrom;
        [NonSerialized] private float alphaTo;
        [NonSerialized] private bool colorTween;
        [NonSerialized] private Color colorFrom;
        [NonSerialized] private Color colorTo;

        private float Now
        {
            get { return tweenUnscaled ? Time.unscaledTime : Time.time; }
        }

        private float Progress()
        {
            if (tweenDuration <= 0f) return 1f;
            return Mathf.Clamp01((Now - tweenStart) / tweenDuration);
        }

        /// <summary>
        /// Unity's CanvasRenderer has no tween of its own; there, Graphic runs one in a coroutine
        /// that sets the colour each frame. Here, starting either kind of tween cancels the other,
        /// and the start value is whatever GetAlpha or GetColor returns at that moment.
        /// </summary>
        internal void StartTween(bool alpha, float toAlpha, Color toColor, float duration, bool ignoreTimeScale, bool useAlphaOfColor)
        {
            tweenUnscaled = ignoreTimeScale;
            tweenStart = Now;
            tweenDuration = duration;
            if (alpha)
            {
                alphaFrom = GetAlpha();
                alphaTo = toAlpha;
                alphaTween = true;
                colorTween = false;
            }
            else
            {
                colorFrom = GetColor();
                colorTo = useAlphaOfColor ? toColor : new Color(toColor.r, toColor.g, toColor.b, colorFrom.a);
                colorTween = true;
                alphaTween = false;
            }
        }

        public float GetAlpha()
        {
            if (alphaTween)
            {
                float p = Progress();
                alphaField = alphaFrom + (alphaTo - alphaFrom) * p;
                if (p >= 1f) alphaTween = false;
            }
            return alphaField;
        }

        public void SetAlpha(float alpha)
        {
            alphaTween = false;
            alphaField = alpha;
        }

        public Color GetColor()
        {
            if (colorTween)
            {
                float p = Progress();
                colorField = Color.Lerp(colorFrom, colorTo, p);
                if (p >= 1f) colorTween = false;
            }
            return colorField;
        }
    }
}
