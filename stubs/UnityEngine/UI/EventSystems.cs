// Stand-in for the engine's UI event system (UnityEngine.EventSystems): selection with select/deselect events, handler interfaces, ExecuteEvents, and an input module that sends move/submit/cancel from Input.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    /// <summary>
    /// Unity's pointer and scroll interfaces declare OnPointerExit, OnPointerDown, OnPointerUp,
    /// OnPointerClick and OnScroll. Here these five declare no method, so a class can implement
    /// them without those methods.
    /// </summary>
    public interface IPointerExitHandler : IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { }
    public interface IPointerUpHandler : IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public abstract partial class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used
        {
            get { return m_Used; }
        }
    }

    public partial class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set
            {
                if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this);
            }
        }
    }

    public partial class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
            moveVector = Vector2.zero;
            moveDir = MoveDirection.None;
        }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            delta = Vector2.zero;
        }

        public Vector2 delta { get; set; }
    }

    /// <summary>The engine's UI base behaviour: the message methods are protected virtual so the UI classes can override them.</summary>
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            var result = data as T;
            if (result == null)
            {
                // Null event data gives an ArgumentException that names null here. Unity builds
                // the same message by calling GetType on the data, so null data throws
                // NullReferenceException there instead.
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data != null ? data.GetType().ToString() : "null", typeof(T)));
            }
            return result;
        }

        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        /// <summary>The components of the object that handle T and are active and enabled, in component order.</summary>
        private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return result;
            }
            foreach (var c in target.GetComponents<Component>())
            {
                if (!(c is T)) continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                result.Add((T)(object)c);
            }
            return result;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try
                {
                    functor(h, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }
    }

    /// <summary>
    /// The current selection: SetSelectedGameObject sends OnDeselect to the old object and OnSelect to the
    /// new one. Each frame it runs the first enabled input module on its object.
    /// </summary>
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;

        [SerializeField]
        private bool m_sendNavigationEvents = true;

        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private bool m_SelectionGuard;
        [NonSerialized] private BaseInputModule m_CurrentInputModule;
        [NonSerialized] private BaseEventData m_DummyData;

        public static EventSystem current
        {
            get
            {
                for (int i = systems.Count - 1; i >= 0; i--)
                {
                    if (systems[i] == null) systems.RemoveAt(i);
                }
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                int index = systems.IndexOf(value);
                if (index >= 0)
                {
                    systems.RemoveAt(index);
                    systems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public BaseInputModule currentInputModule
        {
            get { return m_CurrentInputModule; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }

        /// <summary>Picks the first enabled module on this object that wants to run, and runs it.</summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            BaseInputModule chosen = null;
            foreach (var module in GetComponents<BaseInputModule>())
            {
                if (module == null || !module.isActiveAndEnabled || !module.IsModuleSupported()) continue;
                module.UpdateModule();
                if (chosen == null && module.ShouldActivateModule())
                {
                    chosen = module;
                }
            }
            // When no module wants to activate, this stub deactivates the current module and drops
            // it. Unity keeps its current module in that case, and when it has none it falls back
            // to the first supported module even if that module does not ask to activate.
            if (chosen != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = chosen;
                if (chosen != null) chosen.ActivateModule();
            }
            // Process also runs in the frame a module is switched in, while Unity skips Process in
            // the frame it changes module.
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + m_CurrentSelected;
        }
    }

    /// <summary>The input the modules read: answered by Input.</summary>
    public partial class BaseInput : UIBehaviour
    {
        public virtual float GetAxisRaw(string axisName) { return Input.GetAxisRaw(axisName); }
        public virtual bool GetButtonDown(string buttonName) { return Input.GetButtonDown(buttonName); }
    }

    /// <summary>Base of the input modules. Process is virtual (a module that doesn't override it does nothing).</summary>
    [RequireComponent(typeof(EventSystem))]
    public partial class BaseInputModule : UIBehaviour
    {
        [NonSerialized] private BaseInput m_DefaultInput;
        [NonSerialized] private EventSystem m_EventSystem;

        public BaseInput inputOverride { get; set; }

        public BaseInput input
        {
            get
            {
                if (inputOverride != null) return inputOverride;
                if (m_DefaultInput == null)
                {
                    m_DefaultInput = GetComponent<BaseInput>();
                    if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
                }
                return m_DefaultInput;
            }
        }

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null) m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        public virtual void Process() { }
        public virtual bool IsModuleSupported() { return true; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Math.Abs(x) > Math.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData(eventSystem);
            data.moveVector = new Vector2(x, y);
            data.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return data;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }
    }

    /// <summary>
    /// Sends the keyboard's navigation to the selected object: a new press of the horizontal/vertical
    /// axis sends OnMove (repeating after repeatDelay at inputActionsPerSecond), Submit sends OnSubmit,
    /// Cancel sends OnCancel. Pointer events are not produced (there is no pointer over the UI here).
    /// </summary>
    public partial class StandaloneInputModule : BaseInputModule
    {
        [SerializeField] private string m_HorizontalAxis = "Horizontal";
        [SerializeField] private string m_VerticalAxis = "Vertical";
        [SerializeField] private string m_SubmitButton = "Submit";
        [SerializeField] private string m_CancelButton = "Cancel";
        [SerializeField] private float m_InputActionsPerSecond = 10f;
        [SerializeField] private float m_RepeatDelay = 0.5f;

        [NonSerialized] private int m_ConsecutiveMoveCount;
        [NonSerialized] private Vector2 m_LastMoveVector;
        [NonSerialized] private float m_PrevActionTime;

        public string cancelButton { get { return m_CancelButton; } set { m_CancelButton = value; } }

        public override void ActivateModule()
        {
            base.ActivateModule();
            var es = eventSystem;
            if (es == null) return;
            var toSelect = es.currentSelectedGameObject;
            if (toSelect == null) toSelect = es.firstSelectedGameObject;
            es.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
            var es = eventSystem;
            // Unity's module also sends OnUpdateSelected and pointer events, and still runs its
            // move and submit steps when nothing is selected. This stub does navigation only, and
            // returns before those steps while no object is selected.
            if (es == null || !es.sendNavigationEvents || es.currentSelectedGameObject == null)
            {
                return;
            }
            if (!SendMoveEventToSelectedObject())
            {
                SendSubmitEventToSelectedObject();
            }
        }

        private bool SafeButtonDown(string name)
        {
            // An axis or button name that is not set up makes Unity's Input throw
            // ArgumentException out of the module. Here that reads as not pressed, or as 0 for an
            // axis.
            try { return input.GetButtonDown(name); }
            catch (ArgumentException) { return false; }
        }

        private float SafeAxis(string name)
        {
            try { return input.GetAxisRaw(name); }
            catch (ArgumentException) { return 0f; }
        }

        protected bool SendSubmitEventToSelectedObject()
        {
            var es = eventSystem;
            var data = GetBaseEventData();
            if (SafeButtonDown(m_SubmitButton)) ExecuteEvents.Execute(es.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            if (SafeButtonDown(m_CancelButton)) ExecuteEvents.Execute(es.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            return data.used;
        }

        protected bool SendMoveEventToSelectedObject()
        {
            float time = Time.unscaledTime;
            var movement = new Vector2(SafeAxis(m_HorizontalAxis), SafeAxis(m_VerticalAxis));
            if (Math.Abs(movement.x) < 1e-5f && Math.Abs(movement.y) < 1e-5f)
            {
                m_ConsecutiveMoveCount = 0;
                return false;
            }
            bool similarDir = Vector2.Dot(movement, m_LastMoveVector) > 0f;
            bool allow = m_ConsecutiveMoveCount == 0 || !similarDir;
            if (!allow)
            {
                float wait = m_ConsecutiveMoveCount == 1 ? m_RepeatDelay : 1f / m_InputActionsPerSecond;
                allow = time > m_PrevActionTime + wait;
            }
            if (!allow) return false;
            var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
            if (axisEventData.moveDir != MoveDirection.None)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
                if (!similarDir) m_ConsecutiveMoveCount = 0;
                m_ConsecutiveMoveCount++;
                m_PrevActionTime = time;
                m_LastMoveVector = movement;
            }
            else
            {
                m_ConsecutiveMoveCount = 0;
            }
            return axisEventData.used;
        }
    }
}
