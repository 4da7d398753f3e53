// Stand-in for PlayMaker's state machine runtime (Fsm, FsmState, FsmTransition; the real library can't be had here).
//
// How code (or a test) builds and runs an FSM, since the graphs that scenes held are not here:
//
//     var go = new GameObject("Door");
//     var fsm = go.AddComponent<PlayMakerFSM>();
//     fsm.Fsm.AddState("Idle", new WaitForEvent());          // actions run in the order given
//     fsm.Fsm.AddState("Open", new Activate { activate = true, activables = ... });
//     fsm.Fsm.AddTransition("Idle", "OPEN", "Open");          // event name -> target state
//     fsm.Fsm.AddTransition("Open", "FINISHED", "Idle");      // FINISHED is sent when every action of a state has called Finish()
//     fsm.Fsm.AddGlobalTransition("RESET", "Idle");           // taken from any state
//     var speed = fsm.FsmVariables.Add(new FsmFloat("Speed") { Value = 2f }); // share it with an action field
//     fsm.Fsm.Start();      // or let the player loop call PlayMakerFSM.Start; begins in StartState (the first state added)
//     fsm.SendEvent("OPEN");
//
// Entering a state calls each enabled action's OnEnter in order; then every frame OnUpdate (and
// OnFixedUpdate, OnLateUpdate) of the actions that have not finished; when all have finished the FSM
// sends FINISHED. An event follows the active state's transition (or a global one) at once: the old
// state's actions get OnExit, the new state's actions OnEnter. Fsm.Stop() exits the state; Fsm.Start()
// begins again from the start state.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>A transition of a state: when the event named EventName is sent, go to ToState.</summary>
    [Serializable]
    public partial class FsmTransition
    {
        public FsmEvent FsmEvent { get; set; }
        public string ToState { get; set; }

        public string EventName
        {
            get { return FsmEvent == null ? string.Empty : FsmEvent.Name; }
        }

        public FsmTransition()
        {
        }

        public FsmTransition(string eventName, string toState)
        {
            FsmEvent = FsmEvent.GetFsmEvent(eventName);
            ToState = toState;
        }
    }

    /// <summary>A state: its actions (run in order) and its outgoing transitions.</summary>
    [Serializable]
    public partial class FsmState
    {
        private FsmStateAction[] actions = new FsmStateAction[0];
        private FsmTransition[] transitions = new FsmTransition[0];

        public string Name { get; set; }
        public Fsm Fsm { get; set; }
        public string Description { get; set; }
        public bool Active { get; internal set; }
        public bool Finished { get; internal set; }
        public float StateTime { get; internal set; }

        public FsmStateAction[] Actions
        {
            get { return actions; }
            set { actions = value ?? new FsmStateAction[0]; }
        }

        public FsmTransition[] Transitions
        {
            get { return transitions; }
            set { transitions = value ?? new FsmTransition[0]; }
        }

        public FsmState(string name, Fsm fsm)
        {
            Name = name;
            Fsm = fsm;
        }

        public void AddTransition(string eventName, string toState)
        {
            List<FsmTransition> list = new List<FsmTransition>(transitions);
            list.RemoveAll(t => t.EventName == eventName);
            list.Add(new FsmTransition(eventName, toState));
            transitions = list.ToArray();
        }

        public FsmTransition FindTransition(string eventName)
        {
            foreach (FsmTransition transition in transitions)
            {
                if (transition.EventName == eventName)
                {
                    return transition;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Data of the event being sent (who sent it).</summary>
    public partial class FsmEventData
    {
        public GameObject SentByGameObject;
        public Fsm SentByFsm;
    }

    /// <summary>
    /// One state machine: states, transitions, variables, and the active state. A copy of its component
    /// (Instantiate) gets a copy of it through CloneFor, with the actions' variables rebound to the copy's.
    /// </summary>
    public partial class Fsm
    {
        private const int MaxTransitionsPerCall = 1000;

        private readonly List<FsmState> states = new List<FsmState>();
        private readonly List<FsmTransition> globalTransitions = new List<FsmTransition>();
        private FsmVariables variables = new FsmVariables();
        private string startState;
        private bool preprocessed;
        private int transitionDepth;

        public static FsmEventData EventData = new FsmEventData();

        public string Name { get; set; }
        public string Description { get; set; }
        public MonoBehaviour Owner { get; internal set; }
        public bool Initialized { get; private set; }
        public bool Started { get; private set; }
        public bool Finished { get; private set; }
        public bool HandleFixedUpdate { get; set; }
        public bool HandleLateUpdate { get; set; }
        public bool RestartOnEnable { get; set; }
        public bool ShowStateLabel { get; set; }
        public FsmState ActiveState { get; private set; }
        public FsmState PreviousActiveState { get; private set; }
        public FsmTransition LastTransition { get; private set; }

        public Fsm()
        {
            Name = "FSM";
            RestartOnEnable = true;
        }

        public PlayMakerFSM FsmComponent
        {
            get { return Owner as PlayMakerFSM; }
        }

        public GameObject GameObject
        {
            get { return Owner == null ? null : Owner.gameObject; }
        }

        public string GameObjectName
        {
            get { return GameObject == null ? string.Empty : GameObject.name; }
        }

        public FsmVariables Variables
        {
            get { return variables; }
            set { variables = value ?? new FsmVariables(); }
        }

        public FsmState[] States
        {
            get { return states.ToArray(); }
            set
            {
                states.Clear();
                if (value != null)
                {
                    foreach (FsmState state in value)
                    {
                        AddStateObject(state);
                    }
                }
            }
        }

        public string StartState
        {
            get { return startState ?? (states.Count > 0 ? states[0].Name : null); }
            set { startState = value; }
        }

        public string ActiveStateName
        {
            get { return ActiveState == null ? string.Empty : ActiveState.Name; }
        }

        // ----- building (code and tests) -----

        /// <summary>Adds a state with the given actions (in order); the first state added is the start state.</summary>
        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            FsmState state = new FsmState(name, this);
            state.Actions = actions;
            AddStateObject(state);
            return state;
        }

        /// <summary>Adds a transition: when eventName is sent while fromState is active, go to toState.</summary>
        public FsmTransition AddTransition(string fromState, string eventName, string toState)
        {
            FsmState state = GetState(fromState);
            if (state == null)
            {
                throw new ArgumentException("No state named " + fromState);
            }
            state.AddTransition(eventName, toState);
            return state.FindTransition(eventName);
        }

        /// <summary>Adds a global transition: when eventName is sent in any state, go to toState.</summary>
        public FsmTransition AddGlobalTransition(string eventName, string toState)
        {
            globalTransitions.RemoveAll(t => t.EventName == eventName);
            FsmTransition transition = new FsmTransition(eventName, toState);
            globalTransitions.Add(transition);
            return transition;
        }

        public FsmState GetState(string stateName)
        {
            foreach (FsmState state in states)
            {
                if (state.Name == stateName)
                {
                    return state;
                }
            }
            return null;
        }

        private void AddStateObject(FsmState state)
        {
            state.Fsm = this;
            states.Add(state);
            if (Initialized)
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    InitAction(state, action);
                }
            }
        }

        // ----- lifecycle -----

        /// <summary>Binds the FSM to its owner and wakes every action (Init, Awake). Called by PlayMakerFSM.Awake.</summary>
        public void Init(MonoBehaviour component)
        {
            Owner = component;
            if (Initialized)
            {
                return;
            }
            Initialized = true;
            foreach (FsmState state in states)
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    InitAction(state, action);
                }
            }
        }

        internal void InitAction(FsmState state, FsmStateAction action)
        {
            if (action == null)
            {
                return;
            }
            state.Fsm = this;
            action.Init(state);
            FillSerializedDefaults(action);
            action.Awake();
            if (preprocessed)
            {
                action.OnPreprocess();
            }
        }

        /// <summary>Calls OnPreprocess of every action once.</summary>
        public void Preprocess()
        {
            if (preprocessed)
            {
                return;
            }
            preprocessed = true;
            foreach (FsmState state in states)
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action != null)
                    {
                        action.OnPreprocess();
                    }
                }
            }
        }

        /// <summary>Starts the FSM in its start state (does nothing if already started).</summary>
        public void Start()
        {
            if (Started && ActiveState != null)
            {
                return;
            }
            if (!Initialized && Owner != null)
            {
                Init(Owner);
            }
            if (GetState(StartState) == null)
            {
                return;
            }
            Preprocess();
            Started = true;
            Finished = false;
            FsmState start = GetState(StartState);
            if (start != null)
            {
                EnterState(start);
            }
        }

        /// <summary>Leaves the active state (its actions get OnExit) and stops; Start() begins again.</summary>
        public void Stop()
        {
            if (ActiveState != null)
            {
                ExitState(ActiveState);
            }
            ActiveState = null;
            Started = false;
        }

        // ----- events -----

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent == null || string.IsNullOrEmpty(fsmEvent.Name))
            {
                return;
            }
            Event(fsmEvent.Name);
        }

        /// <summary>Sends an event by name: the active state's transition (or a global one) is taken at once.</summary>
        public void Event(string fsmEventName)
        {
            if (!Started || string.IsNullOrEmpty(fsmEventName))
            {
                return;
            }
            FsmTransition transition = ActiveState == null ? null : ActiveState.FindTransition(fsmEventName);
            if (transition == null)
            {
                foreach (FsmTransition global in globalTransitions)
                {
                    if (global.EventName == fsmEventName)
                    {
                        transition = global;
                        break;
                    }
                }
            }
            if (transition == null || string.IsNullOrEmpty(transition.ToState))
            {
                return;
            }
            FsmState target = GetState(transition.ToState);
            if (target == null)
            {
                Debug.LogError("PlayMaker: " + Name + " has no state named " + transition.ToState);
                return;
            }
            LastTransition = transition;
            SwitchState(target);
        }

        private void SwitchState(FsmState target)
        {
            if (transitionDepth >= MaxTransitionsPerCall)
            {
                Debug.LogError("PlayMaker: " + Name + " loops through more than " + MaxTransitionsPerCall + " transitions; stopped in " + ActiveStateName);
                return;
            }
            transitionDepth++;
            try
            {
                if (ActiveState != null)
                {
                    ExitState(ActiveState);
                }
                EnterState(target);
            }
            finally
            {
                transitionDepth--;
            }
        }

        private void EnterState(FsmState state)
        {
            PreviousActiveState = ActiveState;
            ActiveState = state;
            state.Active = true;
            state.Finished = false;
            state.StateTime = 0f;
            foreach (FsmStateAction action in state.Actions)
            {
                if (action != null)
                {
                    action.Finished = false;
                    action.Active = action.Enabled;
                    action.Entered = false;
                }
            }
            foreach (FsmStateAction action in state.Actions)
            {
                if (action == null || !action.Enabled)
                {
                    continue;
                }
                action.Entered = true;
                action.OnEnter();
                if (ActiveState != state)
                {
                    return;
                }
            }
            CheckAllActionsFinished(state);
        }

        private void ExitState(FsmState state)
        {
            state.Active = false;
            foreach (FsmStateAction action in state.Actions)
            {
                if (action == null || !action.Entered)
                {
                    continue;
                }
                action.Entered = false;
                action.Active = false;
                action.OnExit();
            }
        }

        private void CheckAllActionsFinished(FsmState state)
        {
            if (ActiveState != state || state.Finished)
            {
                return;
            }
            foreach (FsmStateAction action in state.Actions)
            {
                if (action != null && action.Enabled && !action.Finished)
                {
                    return;
                }
            }
            state.Finished = true;
            Event(FsmEvent.Finished);
        }

        // ----- per frame (called by PlayMakerFSM) -----

        public void Update()
        {
            if (Started && ActiveState != null)
            {
                ActiveState.StateTime += Time.deltaTime;
            }
            RunActions(a => a.OnUpdate());
        }

        public void FixedUpdate()
        {
            RunActions(a => a.OnFixedUpdate());
        }

        public void LateUpdate()
        {
            RunActions(a => a.OnLateUpdate());
        }

        // Calls one update of the active state's running actions, until one leaves the state.
        private void RunActions(System.Action<FsmStateAction> call)
        {
            FsmState state = ActiveState;
            if (!Started || state == null)
            {
                return;
            }
            foreach (FsmStateAction action in state.Actions)
            {
                if (action == null || !action.Active || action.Finished)
                {
                    continue;
                }
                call(action);
                if (ActiveState != state)
                {
                    return;
                }
            }
            CheckAllActionsFinished(state);
        }

        // ----- copies -----

        /// <summary>
        /// A copy of this FSM for another component: same states, transitions and settings; its own
        /// variables (copies), and copies of the actions whose variable fields point at the copied variables
        /// (fields holding their own values get their own copies). The copy is not initialized or started.
        /// </summary>
        public Fsm CloneFor(MonoBehaviour owner)
        {
            Fsm copy = new Fsm();
            copy.Name = Name;
            copy.Description = Description;
            copy.Owner = owner;
            copy.HandleFixedUpdate = HandleFixedUpdate;
            copy.HandleLateUpdate = HandleLateUpdate;
            copy.RestartOnEnable = RestartOnEnable;
            copy.ShowStateLabel = ShowStateLabel;
            copy.startState = startState;
            Dictionary<NamedVariable, NamedVariable> variableMap = new Dictionary<NamedVariable, NamedVariable>(ReferenceEqualityComparer.Instance);
            foreach (NamedVariable variable in variables.GetAllNamedVariables())
            {
                NamedVariable clone = variable.Clone();
                variableMap[variable] = clone;
                copy.variables.Add(clone);
            }
            foreach (FsmTransition transition in globalTransitions)
            {
                copy.globalTransitions.Add(new FsmTransition(transition.EventName, transition.ToState));
            }
            foreach (FsmState state in states)
            {
                FsmState stateCopy = new FsmState(state.Name, copy);
                stateCopy.Description = state.Description;
                List<FsmStateAction> actionCopies = new List<FsmStateAction>();
                foreach (FsmStateAction action in state.Actions)
                {
                    actionCopies.Add(action == null ? null : action.CloneAction(variableMap));
                }
                stateCopy.Actions = actionCopies.ToArray();
                List<FsmTransition> transitions = new List<FsmTransition>();
                foreach (FsmTransition transition in state.Transitions)
                {
                    transitions.Add(new FsmTransition(transition.EventName, transition.ToState));
                }
                stateCopy.Transitions = transitions.ToArray();
                copy.states.Add(stateCopy);
            }
            return copy;
        }

        // ----- targets -----

        /// <summary>The owner's game object, or the one the FsmOwnerDefault names.</summary>
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
        }

        /// <summary>
        /// As Unity's serializer leaves no serialized class field null, every null FSM variable field of an
        /// action gets a fresh value (an FsmEvent field stays null: no event).
        /// </summary>
        private static void FillSerializedDefaults(FsmStateAction action)
        {
            for (Type type = action.GetType(); type != null && type != typeof(FsmStateAction); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    bool fillable = typeof(NamedVariable).IsAssignableFrom(fieldType) || fieldType == typeof(FsmOwnerDefault)
                        || fieldType == typeof(FsmVar) || fieldType == typeof(FsmAnimationCurve);
                    if (!fillable || fieldType.IsAbstract || field.GetValue(action) != null)
                    {
                        continue;
                    }
                    if (fieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(fieldType);
                        // An enum variable holds the first value of the enum its [ObjectType] names.
                        ObjectTypeAttribute objectType = field.GetCustomAttribute<ObjectTypeAttribute>();
                        if (value is FsmEnum && objectType != null && objectType.ObjectType != null && objectType.ObjectType.IsEnum)
                        {
                            ((FsmEnum)value).EnumType = objectType.ObjectType;
                        }
                        field.SetValue(action, value);
                    }
                }
            }
        }

        public override string ToString()
        {
            return GameObjectName + " : " + Name;
        }
    }
}
