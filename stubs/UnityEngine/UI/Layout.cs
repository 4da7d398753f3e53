// Stand-in for the engine's UI layout (UnityEngine.UI LayoutElement, LayoutGroup, HorizontalLayoutGroup, LayoutUtility): sizes summed from the children; children are not moved.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float minHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        /// <summary>
        /// These setters only store the value; Unity's also mark the layout for rebuild when the
        /// value changes.
        /// </summary>
        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
    }

    [Serializable]
    public partial class RectOffset
    {
        public RectOffset() { }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }

    public static partial class LayoutUtility
    {
        /// <summary>The value of the highest-priority layout element that sets it (negative means unset), as the engine picks it.</summary>
        private static float Get(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float result = defaultValue;
            int priority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                var e = c as ILayoutElement;
                if (e == null) continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority)
                {
                    result = v;
                    priority = e.layoutPriority;
                }
                else if (e.layoutPriority == priority && v > result)
                {
                    result = v;
                }
            }
            return result;
        }

        public static float GetMinWidth(RectTransform rect) { return Get(rect, e => e.minWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return Get(rect, e => e.minHeight, 0f); }
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
    }

    /// <summary>Layout sizes computed from the active children (padding plus the children's sizes and spacing).</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        protected List<RectTransform> rectChildren
        {
            get
            {
                var result = new List<RectTransform>();
                var t = transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    var rt = t.GetChild(i) as RectTransform;
                    if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                    bool ignore = false;
                    foreach (var c in rt.GetComponents<Component>())
                    {
                        var ig = c as ILayoutIgnorer;
                        var b = c as Behaviour;
                        if (ig != null && ig.ignoreLayout && (b == null || b.isActiveAndEnabled)) ignore = true;
                    }
                    if (!ignore) result.Add(rt);
                }
                return result;
            }
        }

        /// <summary>The axis children are laid along (0 horizontal, 1 vertical), or -1 for a grid.</summary>
        internal virtual int MainAxis
        {
            get { return -1; }
        }

        internal virtual float Spacing
        {
            get { return 0f; }
        }

        private float Size(int axis, Func<RectTransform, int, float> childSize)
        {
            float pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            var children = rectChildren;
            if (MainAxis == axis)
            {
                float total = 0f;
                // Every child's size here comes from LayoutUtility. Unity instead uses the child's
                // sizeDelta when the group does not control child size, and can weigh it by the
                // child's scale; this stub has neither option.
                foreach (var c in children) total += childSize(c, axis);
                if (children.Count > 1) total += Spacing * (children.Count - 1);
                return pad + total;
            }
            float max = 0f;
            foreach (var c in children) max = Math.Max(max, childSize(c, axis));
            return pad + max;
        }

        public virtual float minWidth { get { return Size(0, LayoutUtility.GetMinSize); } }
        public virtual float minHeight { get { return Size(1, LayoutUtility.GetMinSize); } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        internal override float Spacing
        {
            get { return m_Spacing; }
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis
        {
            get { return 0; }
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Text : ILayoutElement
    {
        public virtual int layoutPriority { get { return 0; } }
    }

    public partial class Image : ILayoutElement
    {
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual int layoutPriority { get { return 0; } }
    }
}
