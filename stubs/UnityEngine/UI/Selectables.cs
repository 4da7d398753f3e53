// Stand-in for the engine's UI controls (UnityEngine.UI Selectable, Navigation, Button, Toggle, ToggleGroup, Slider, Scrollbar, Dropdown, ScrollRect): their state and events work; nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation
        {
            get
            {
                var n = new Navigation();
                n.m_Mode = Mode.Automatic;
                return n;
            }
        }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
                && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public partial struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                var c = new ColorBlock();
                c.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                c.m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                c.m_PressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f);
                c.m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                c.m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f);
                c.m_ColorMultiplier = 1f;
                c.m_FadeDuration = 0.1f;
                return c;
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && selectedColor == other.selectedColor && disabledColor == other.disabledColor
                && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
    }

    /// <summary>
    /// Interactable state (with parent CanvasGroups), navigation (explicit links, or the nearest
    /// selectable in the direction for automatic modes), selection through EventSystem.current, and the
    /// colour tint of the target graphic by state.
    /// </summary>
    public partial class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        [NonSerialized] private bool isPointerInside;
        [NonSerialized] private bool isPointerDown;
        [NonSerialized] private bool hasSelection;

        public static Selectable[] allSelectablesArray
        {
            get
            {
                s_Selectables.RemoveAll(s => s == null);
                return s_Selectables.ToArray();
            }
        }

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        /// <summary>Interactable, and no parent CanvasGroup (up to one ignoring its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) return true;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            // After the flags are cleared this applies the Normal or Disabled colour, times the
            // multiplier. Unity instead resets a colour-tint target to plain white when the
            // selectable is disabled.
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>The colour-tint transition: the target graphic's CanvasRenderer colour fades to the state's colour.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only the colour-tint transition does anything in this stub; with SpriteSwap or
            // Animation selected nothing changes, unlike Unity, which swaps the target Image's
            // sprite or sets the Animator trigger for the state.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
            Color c;
            switch (state)
            {
                case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                case SelectionState.Selected: c = m_Colors.selectedColor; break;
                case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                default: c = m_Colors.normalColor; break;
            }
            m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private Selectable FindExplicitOr(Selectable explicitTarget, Vector3 dir, Navigation.Mode axisMode)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axisMode) != 0) return FindSelectable(transform.rotation * dir);
            return null;
        }

        public virtual Selectable FindSelectableOnLeft() { return FindExplicitOr(m_Navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal); }
        public virtual Selectable FindSelectableOnRight() { return FindExplicitOr(m_Navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal); }
        public virtual Selectable FindSelectableOnUp() { return FindExplicitOr(m_Navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical); }
        public virtual Selectable FindSelectableOnDown() { return FindExplicitOr(m_Navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical); }

        /// <summary>The best-scored active, interactable selectable in the direction (dot over squared distance).</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            // This stub measures from this object's transform position to each candidate's
            // transform position. Unity measures from the point on this RectTransform's edge in
            // the given direction to the centre of each candidate's rect, so pivots and sizes can
            // pick a different winner there.
            dir = dir.normalized;
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (var sel in allSelectablesArray)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None || !sel.isActiveAndEnabled) continue;
                Vector3 v = sel.transform.position - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best)
                {
                    best = score;
                    bestPick = sel;
                }
            }
            return bestPick;
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive())
            {
                eventData.selectedObject = sel.gameObject;
            }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>Makes this the EventSystem's selected object (nothing happens while it is already selecting).</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>onClick is invoked by Submit, when active and interactable.</summary>
    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable()) return;
            // The pressed tint stays until the next pointer or selection event. Unity starts a
            // coroutine after submit that fades back to the current state once fadeDuration has
            // passed.
            DoStateTransition(SelectionState.Pressed, false);
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition
        {
            None = 0,
            Fade = 1
        }

        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect();
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void PlayEffect()
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, toggleTransition == ToggleTransition.None ? 0f : 0.1f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            // With toggleTransition Fade this fades the checkmark over 0.1 seconds on enable.
            // Unity applies the checkmark's alpha instantly on enable.
            PlayEffect();
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            NotifyToggleOn(toggle, true);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // The stub accepts any toggle, including null or one never registered, and simply
            // turns off every other member. Unity throws an ArgumentException when the toggle is
            // null or not in the group.
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Exists(t => t.isOn);
        }
    }

    /// <summary>value clamped to [minValue, maxValue] (rounded with wholeNumbers); onValueChanged sent when it changes.</summary>
    public partial class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private Direction m_Direction;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? (float)Math.Round(m_Value, MidpointRounding.ToEven) : m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get
            {
                if (Math.Abs(m_MinValue - m_MaxValue) < 1e-6f) return 0f;
                return Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        private float ClampValue(float input)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = Math.Max(lo, Math.Min(hi, input));
            if (m_WholeNumbers) v = (float)Math.Round(v, MidpointRounding.ToEven);
            return v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        private bool Horizontal
        {
            get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; }
        }

        private bool Reversed
        {
            get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; }
        }

        private float StepSize
        {
            get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; }
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (Horizontal && FindSelectableOnLeft() == null) Set(Reversed ? value + StepSize : value - StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (Horizontal && FindSelectableOnRight() == null) Set(Reversed ? value - StepSize : value + StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (!Horizontal && FindSelectableOnUp() == null) Set(Reversed ? value - StepSize : value + StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (!Horizontal && FindSelectableOnDown() == null) Set(Reversed ? value + StepSize : value - StepSize, true);
                    else base.OnMove(eventData);
                    break;
            }
        }

        public override Selectable FindSelectableOnLeft()
        {
            if (navigation.mode == Navigation.Mode.Automatic && Horizontal) return null;
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (navigation.mode == Navigation.Mode.Automatic && Horizontal) return null;
            return base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !Horizontal) return null;
            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !Horizontal) return null;
            return base.FindSelectableOnDown();
        }
    }

    /// <summary>value in [0, 1] (stepped by numberOfSteps), size in [0, 1]; onValueChanged sent when value changes.</summary>
    public partial class Scrollbar : Selectable
    {
        [Serializable]
        public partial class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = (float)Math.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == m_Value) return;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
    }

    /// <summary>Options, the chosen value (clamped to the options) with onValueChanged, and the caption refreshed from the option.</summary>
    public partial class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public partial class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        [NonSerialized] private bool m_Shown;

        public List<OptionData> options
        {
            get { return m_Options.options; }
            set { m_Options.options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        private void Set(int input, bool sendCallback)
        {
            if (Application.isPlaying && (input == m_Value || options.Count == 0)) return;
            m_Value = Math.Max(0, Math.Min(options.Count - 1, input));
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? string.Empty;
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data.image;
                m_CaptionImage.enabled = data.image != null;
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Showing only sets this flag in the stub; no list or blocker object is built. Unity
            // instantiates the option list from the template, plus a full-screen blocker, and Hide
            // destroys them again after the fade.
            m_Shown = true;
        }

        public void Hide()
        {
            m_Shown = false;
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }
    }

    /// <summary>
    /// Normalized positions kept and written through to the content's anchored position when the content
    /// is larger than the viewport (0 = left/bottom, 1 = right/top); onValueChanged sent on change.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable]
        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Normalized = new Vector2(0f, 1f);

        public RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        public Vector2 normalizedPosition
        {
            // The stub returns the last value stored by SetNormalizedPosition. Unity computes it
            // from the current content and view bounds, so there it follows content moved by
            // dragging or by other code, and it reads 0 or 1 when the content fits inside the
            // viewport.
            get { return m_Normalized; }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            var old = m_Normalized;
            m_Normalized = axis == 0 ? new Vector2(value, m_Normalized.y) : new Vector2(m_Normalized.x, value);
            var view = viewRect;
            if (m_Content != null && view != null)
            {
                float contentSize = axis == 0 ? m_Content.rect.width : m_Content.rect.height;
                float viewSize = axis == 0 ? view.rect.width : view.rect.height;
                float hidden = contentSize - viewSize;
                if (hidden > 0f)
                {
                    // The content's edge at 0 shows its start (left/bottom); at 1 its end (right/top).
                    var a = m_Content.anchoredPosition;
                    // The offsets assume content aligned to the viewport's top-left. For example,
                    // with 200 hidden units and a value of 0.25, x becomes -50 and y becomes 150.
                    // Unity derives the anchored position from the content and view bounds, so any
                    // pivot or anchor works there.
                    float offset = -value * hidden;
                    if (axis == 0) m_Content.anchoredPosition = new Vector2(offset, a.y);
                    else m_Content.anchoredPosition = new Vector2(a.x, (1f - value) * hidden);
                }
            }
            if (axis == 0 && m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(value);
            if (axis == 1 && m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(value);
            // Fires at once, once per axis. Setting normalizedPosition from (0, 1) to (0.5, 0.5)
            // therefore sends (0.5, 1) and then (0.5, 0.5). Unity raises onValueChanged from
            // LateUpdate, once, after the bounds change, and updates the scrollbars there too.
            if (old != m_Normalized) m_OnValueChanged.Invoke(m_Normalized);
        }
    }
}
