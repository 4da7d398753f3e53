// Stand-in for RSG's Fluent State Machine core (IState, AbstractState; the real library can't be had here).
// The repository holds the builder classes and State (src/RSG); these are the states they build. The
// builder interface names the game's RSG.State, so it lives with it (src/RSG/IStateBuilder.cs).
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>A state of a hierarchical machine; the root is the machine itself.</summary>
    public partial interface IState
    {
        IState Parent { get; set; }

        /// <summary>Exits the active child (if any) and enters the named child.</summary>
        void ChangeState(string stateName);

        /// <summary>Enters the named child on top of the active ones (the one below stays, inactive).</summary>
        void PushState(string stateName);

        /// <summary>Exits the active child.</summary>
        void PopState();

        /// <summary>Updates the deepest active state: its update action, then its conditions.</summary>
        void Update(float deltaTime);

        void Enter();

        void Exit();

        /// <summary>Sends the event to the deepest active state that has a handler for it.</summary>
        void TriggerEvent(string name);

        void TriggerEvent(string name, EventArgs eventArgs);
    }

    public abstract partial class AbstractState : IState
    {
        private struct Condition
        {
            public Func<bool> Predicate;
            public Action Action;
        }

        private readonly Dictionary<string, IState> children = new Dictionary<string, IState>();
        private readonly Stack<IState> activeChildren = new Stack<IState>();
        private readonly List<Condition> conditions = new List<Condition>();
        private readonly Dictionary<string, Action<EventArgs>> events = new Dictionary<string, Action<EventArgs>>();
        private Action onEnter;
        private Action onExit;
        private Action<float> onUpdate;

        public IState Parent { get; set; }

        public void AddChild(IState newState, string stateName)
        {
            if (children.ContainsKey(stateName))
            {
                throw new ApplicationException("State with name \"" + stateName + "\" already exists in list of children.");
            }
            newState.Parent = this;
            children.Add(stateName, newState);
        }

        public void AddChild(IState newState)
        {
            AddChild(newState, newState.GetType().Name);
        }

        public void SetEnterAction(Action onEnter)
        {
            this.onEnter = onEnter;
        }

        public void SetExitAction(Action onExit)
        {
            this.onExit = onExit;
        }

        public void SetUpdateAction(Action<float> onUpdate)
        {
            this.onUpdate = onUpdate;
        }

        public void SetCondition(Func<bool> predicate, Action action)
        {
            conditions.Add(new Condition { Predicate = predicate, Action = action });
        }

        public void SetEvent<TEvent>(string identifier, Action<TEvent> eventTriggeredAction) where TEvent : EventArgs
        {
            events[identifier] = args => eventTriggeredAction((TEvent)args);
        }

        public void ChangeState(string stateName)
        {
            IState newState = FindChild(stateName);
            if (activeChildren.Count > 0)
            {
                activeChildren.Pop().Exit();
            }
            activeChildren.Push(newState);
            newState.Enter();
        }

        public void PushState(string stateName)
        {
            IState newState = FindChild(stateName);
            activeChildren.Push(newState);
            newState.Enter();
        }

        public void PopState()
        {
            if (activeChildren.Count == 0)
            {
                throw new ApplicationException("PopState called on state with no active children to pop.");
            }
            activeChildren.Pop().Exit();
        }

        public virtual void Update(float deltaTime)
        {
            if (activeChildren.Count > 0)
            {
                activeChildren.Peek().Update(deltaTime);
                return;
            }
            if (onUpdate != null)
            {
                onUpdate(deltaTime);
            }
            foreach (Condition condition in conditions.ToArray())
            {
                if (condition.Predicate())
                {
                    condition.Action();
                }
            }
        }

        public virtual void Enter()
        {
            if (onEnter != null)
            {
                onEnter();
            }
        }

        public virtual void Exit()
        {
            while (activeChildren.Count > 0)
            {
                activeChildren.Pop().Exit();
            }
            if (onExit != null)
            {
                onExit();
            }
        }

        public void TriggerEvent(string name)
        {
            TriggerEvent(name, EventArgs.Empty);
        }

        public void TriggerEvent(string name, EventArgs eventArgs)
        {
            if (activeChildren.Count > 0)
            {
                activeChildren.Peek().TriggerEvent(name, eventArgs);
                return;
            }
            Action<EventArgs> handler;
            if (events.TryGetValue(name, out handler))
            {
                handler(eventArgs);
            }
        }

        private IState FindChild(string stateName)
        {
            IState state;
            if (!children.TryGetValue(stateName, out state))
            {
                throw new ApplicationException("Tried to change to state \"" + stateName + "\", but it is not in the list of children.");
            }
            return state;
        }
    }
}
