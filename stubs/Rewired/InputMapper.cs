// Stand-in for Rewired's InputMapper (input library; the real one can't be had here): listens for the next key or button on a controller map's controller and binds it to an action, asking first when it clashes with another binding.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public partial class InputMapper
    {
        static readonly List<InputMapper> running = new List<InputMapper>();

        Context context;
        double startTime = -1;
        bool awaitingResponse;

        public InputMapper()
        {
            options = new Options();
        }

        public Options options { get; set; }
        public bool isRunning { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<ErrorEventData> ErrorEvent;
        public event Action<CanceledEventData> CanceledEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<TimedOutEventData> TimedOutEvent;
        public event Action<StartedEventData> StartedEvent;

        /// <summary>Starts listening for the element to bind to context.actionId in context.controllerMap.</summary>
        public bool Start(Context mappingContext)
        {
            if (isRunning)
                StopInternal(false);
            if (mappingContext == null || mappingContext.controllerMap == null || RewiredActionTable.Get(mappingContext.actionId) == null)
            {
                RaiseError(mappingContext == null ? "The context is null." :
                    mappingContext.controllerMap == null ? "The context has no controller map." : "The context's action does not exist.");
                return false;
            }
            context = mappingContext;
            isRunning = true;
            awaitingResponse = false;
            startTime = -1;
            if (!running.Contains(this))
                running.Add(this);
            if (StartedEvent != null)
                StartedEvent(new StartedEventData(this));
            return true;
        }

        /// <summary>Stops listening; StoppedEvent is raised if it was listening.</summary>
        public void Stop()
        {
            StopInternal(true);
        }

        void StopInternal(bool raise)
        {
            if (!isRunning)
                return;
            isRunning = false;
            awaitingResponse = false;
            running.Remove(this);
            if (raise && StoppedEvent != null)
                StoppedEvent(new StoppedEventData(this));
        }

        void RaiseError(string message)
        {
            UnityEngine.Debug.LogError("Rewired InputMapper: " + message);
            if (ErrorEvent != null)
                ErrorEvent(new ErrorEventData(this, message));
        }

        internal static void StopAll()
        {
            foreach (InputMapper m in running.ToArray())
                m.StopInternal(false);
        }

        internal static void UpdateAll(double now)
        {
            foreach (InputMapper m in running.ToArray())
                m.Update(now);
        }

        void Update(double now)
        {
            if (!isRunning || awaitingResponse)
                return;
            if (startTime < 0)
                startTime = now;
            Controller controller = context.controllerMap.controller;
            int element = controller != null ? FirstAllowedElementDown(controller) : -1;
            if (element < 0)
            {
                if (options.timeout > 0f && now - startTime >= options.timeout)
                {
                    if (TimedOutEvent != null)
                        TimedOutEvent(new TimedOutEventData(this));
                    StopInternal(true);
                }
                return;
            }
            ElementAssignment assignment = MakeAssignment(controller, element);
            List<ElementAssignmentConflictInfo> conflicts = FindConflicts(assignment);
            if (conflicts.Count == 0)
            {
                Apply(context, assignment, conflicts, false);
                return;
            }
            awaitingResponse = true;
            Context ctx = context;
            bool answered = false;
            Action<ConflictResponse> callback = response =>
            {
                if (answered)
                    return;
                answered = true;
                awaitingResponse = false;
                switch (response)
                {
                    case ConflictResponse.Replace:
                        Apply(ctx, assignment, conflicts, true);
                        break;
                    case ConflictResponse.Add:
                        Apply(ctx, assignment, conflicts, false);
                        break;
                    case ConflictResponse.Cancel:
                        if (CanceledEvent != null)
                            CanceledEvent(new CanceledEventData(this));
                        StopInternal(true);
                        break;
                    case ConflictResponse.Ignore:
                        break;
                }
            };
            if (ConflictFoundEvent != null)
                ConflictFoundEvent(new ConflictFoundEventData(this, assignment, conflicts, callback));
            else
                callback(options.defaultActionWhenConflictFound);
        }

        int FirstAllowedElementDown(Controller controller)
        {
            if (controller.type == ControllerType.Mouse)
            {
                // The mouse's axes (0 X, 1 Y) are left out when the options say so; its buttons always count.
                foreach (int id in new[] { Mouse.XAxis, Mouse.YAxis, Mouse.Wheel, Mouse.LeftButton, Mouse.RightButton, Mouse.MiddleButton })
                {
                    if ((id == Mouse.XAxis && options.ignoreMouseXAxis) || (id == Mouse.YAxis && options.ignoreMouseYAxis))
                        continue;
                    if (IsDown(controller, id))
                        return id;
                }
                return -1;
            }
            return controller.GetFirstElementDown(!options.allowAxes);
        }

        static bool IsDown(Controller c, int id)
        {
            return Math.Abs(c.GetElementValue(id)) > RewiredActionTable.buttonDeadZone
                && !(Math.Abs(c.GetElementValuePrev(id)) > RewiredActionTable.buttonDeadZone);
        }

        ElementAssignment MakeAssignment(Controller controller, int element)
        {
            ElementAssignment a = new ElementAssignment();
            a.controllerType = controller.type;
            a.actionId = context.actionId;
            a.elementIdentifierId = element;
            a.keyboardKey = controller.type == ControllerType.Keyboard ? (UnityEngine.KeyCode)element : UnityEngine.KeyCode.None;
            bool isButton = controller.IsButtonElement(element);
            a.elementType = isButton ? ControllerElementType.Button : ControllerElementType.Axis;
            if (isButton)
            {
                a.axisRange = AxisRange.Full;
                a.axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            }
            else
            {
                float v = controller.GetElementValue(element);
                a.axisRange = context.actionRange == AxisRange.Full ? AxisRange.Full : (v < 0f ? AxisRange.Negative : AxisRange.Positive);
                a.axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            }
            ActionElementMap replace = context.actionElementMapToReplace;
            a.elementMapId = replace != null && replace.controllerMap == context.controllerMap ? replace.id : -1;
            return a;
        }

        /// <summary>The bindings of the same controller (every category of this player, and of the other players if the options say so) on the same element.</summary>
        List<ElementAssignmentConflictInfo> FindConflicts(ElementAssignment a)
        {
            List<ElementAssignmentConflictInfo> conflicts = new List<ElementAssignmentConflictInfo>();
            if (!options.checkForConflicts)
                return conflicts;
            ControllerMap target = context.controllerMap;
            IEnumerable<Player> players = options.checkForConflictsWithAllPlayers
                ? ReInput.players.AllPlayers
                : (target.player != null ? new[] { target.player } : new Player[0]);
            List<ControllerMap> maps = new List<ControllerMap>();
            foreach (Player p in players)
            {
                maps.AddRange(p.controllers.maps.Raw.Where(m => m.controllerType == target.controllerType && m.controllerId == target.controllerId));
            }
            if (!maps.Contains(target))
                maps.Add(target);
            foreach (ControllerMap m in maps)
            {
                foreach (ActionElementMap e in m.AllMaps)
                {
                    if (e.id == a.elementMapId || e.elementIdentifierId != a.elementIdentifierId)
                        continue;
                    if (e.actionId == a.actionId && !options.checkForConflictsWithSelf)
                        continue;
                    conflicts.Add(new ElementAssignmentConflictInfo(m.player != null ? m.player.id : -1, m, e));
                }
            }
            return conflicts;
        }

        void Apply(Context ctx, ElementAssignment assignment, List<ElementAssignmentConflictInfo> conflicts, bool removeConflicts)
        {
            if (removeConflicts)
            {
                foreach (ElementAssignmentConflictInfo c in conflicts)
                    c.controllerMap.DeleteElementMap(c.elementMap.id);
            }
            ActionElementMap map = ctx.controllerMap.ReplaceOrCreateElementMap(assignment);
            if (InputMappedEvent != null)
                InputMappedEvent(new InputMappedEventData(this, map));
            StopInternal(true);
        }

        // ---------------- nested types ----------------

        public enum ConflictResponse
        {
            Cancel = 0,
            Replace = 1,
            Add = 2,
            Ignore = 3
        }

        public partial class Options
        {
            public Options()
            {
                timeout = 5f;
                checkForConflicts = true;
                checkForConflictsWithSelf = false;
                allowAxes = true;
                allowButtons = true;
                ignoreMouseXAxis = true;
                ignoreMouseYAxis = true;
                defaultActionWhenConflictFound = ConflictResponse.Replace;
            }

            public float timeout { get; set; }
            public bool checkForConflicts { get; set; }
            public bool checkForConflictsWithSelf { get; set; }
            public bool checkForConflictsWithAllPlayers { get; set; }
            public bool allowAxes { get; set; }
            /// <summary>
            /// This stub never reads allowButtons or allowKeyboardKeysWithModifiers, so buttons are
            /// always accepted and a key is bound alone, without modifiers; Rewired honors both
            /// options.
            /// </summary>
            public bool allowButtons { get; set; }
            public bool ignoreMouseXAxis { get; set; }
            public bool ignoreMouseYAxis { get; set; }
            public bool allowKeyboardKeysWithModifiers { get; set; }
            public ConflictResponse defaultActionWhenConflictFound { get; set; }
        }

        public partial class Context
        {
            public int actionId { get; set; }
            public AxisRange actionRange { get; set; }
            public ControllerMap controllerMap { get; set; }
            public ActionElementMap actionElementMapToReplace { get; set; }
        }

        public partial class EventData
        {
            protected EventData(InputMapper inputMapper)
            {
                this.inputMapper = inputMapper;
            }

            public InputMapper inputMapper { get; private set; }
        }

        public partial class InputMappedEventData : EventData
        {
            public InputMappedEventData(InputMapper inputMapper, ActionElementMap actionElementMap) : base(inputMapper)
            {
                this.actionElementMap = actionElementMap;
            }

            public ActionElementMap actionElementMap { get; private set; }
        }

        public partial class ConflictFoundEventData : EventData
        {
            public ConflictFoundEventData(InputMapper inputMapper, ElementAssignment assignment, IList<ElementAssignmentConflictInfo> conflicts,
                Action<ConflictResponse> responseCallback) : base(inputMapper)
            {
                this.assignment = assignment;
                this.conflicts = conflicts;
                this.responseCallback = responseCallback;
            }

            public ElementAssignment assignment { get; private set; }
            public IList<ElementAssignmentConflictInfo> conflicts { get; private set; }
            public Action<ConflictResponse> responseCallback { get; private set; }
        }

        public partial class ErrorEventData : EventData
        {
            public ErrorEventData(InputMapper inputMapper, string message) : base(inputMapper)
            {
                this.message = message;
            }

            public string message { get; private set; }
        }

        public partial class CanceledEventData : EventData
        {
            public CanceledEventData(InputMapper inputMapper) : base(inputMapper)
            {
            }
        }

        public partial class StoppedEventData : EventData
        {
            public StoppedEventData(InputMapper inputMapper) : base(inputMapper)
            {
            }
        }

        public partial class TimedOutEventData : EventData
        {
            public TimedOutEventData(InputMapper inputMapper) : base(inputMapper)
            {
            }
        }

        public partial class StartedEventData : EventData
        {
            public StartedEventData(InputMapper inputMapper) : base(inputMapper)
            {
            }
        }
    }
}
