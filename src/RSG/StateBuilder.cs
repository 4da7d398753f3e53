/*
 * Fluent builder for a single state. The constructor creates a state of type T and adds it as a
 * child of the given parent state. The configuration methods register callbacks on it and return
 * the same builder, and End returns the parent builder so the chain carries on one level up.
 * Nested State calls pass this builder and its state as parent, so their states become children of
 * this one. Each callback wrapper captures this builder's state and passes it in as the typed T
 * argument.
 */
using System;

namespace RSG
{
    public class StateBuilder<T, TParent> : IStateBuilder<T, TParent> where T : AbstractState, new()
    {
        private readonly TParent parentBuilder;
        /// <summary>
        /// Created once in the constructor and never replaced, so every wrapper refers to the same
        /// instance.
        /// </summary>
        private T state;

        public StateBuilder(TParent parentBuilder, AbstractState parentState)
        {
            this.parentBuilder = parentBuilder;
            this.state = new T();
            parentState.AddChild(this.state);
        }

        public StateBuilder(TParent parentBuilder, AbstractState parentState, string name)
        {
            this.parentBuilder = parentBuilder;
            this.state = new T();

            // The named overload hands the name to AddChild together with the state.
            parentState.AddChild(this.state, name);
        }

        /// <summary>
        /// The child builder's parent type is this builder's own interface, so End on the child
        /// returns IStateBuilder&lt;T, TParent&gt;; two End calls from a grandchild get back to
        /// TParent.
        /// </summary>
        public IStateBuilder<NewStateT, IStateBuilder<T, TParent>> State<NewStateT>() where NewStateT : AbstractState, new()
        {
            return new StateBuilder<NewStateT, IStateBuilder<T, TParent>>(this, this.state);
        }

        public IStateBuilder<NewStateT, IStateBuilder<T, TParent>> State<NewStateT>(string name) where NewStateT : AbstractState, new()
        {
            return new StateBuilder<NewStateT, IStateBuilder<T, TParent>>(this, this.state, name);
        }

        public IStateBuilder<State, IStateBuilder<T, TParent>> State(string name)
        {
            return new StateBuilder<State, IStateBuilder<T, TParent>>(this, this.state, name);
        }

        public IStateBuilder<T, TParent> Enter(Action<T> onEnter)
        {
            // The wrapper turns Action<T> into the parameterless action the state stores,
            // supplying this.state as the argument.
            this.state.SetEnterAction(() =>
            {
                onEnter(this.state);
            });

            return this;
        }

        public IStateBuilder<T, TParent> Exit(Action<T> onExit)
        {
            this.state.SetExitAction(() =>
            {
                onExit(this.state);
            });

            return this;
        }

        public IStateBuilder<T, TParent> Update(Action<T, float> onUpdate)
        {
            this.state.SetUpdateAction(dt =>
            {
                onUpdate(this.state, dt);
            });

            return this;
        }

        public IStateBuilder<T, TParent> Condition(Func<bool> predicate, Action<T> action)
        {
            // The predicate goes in unchanged; only the action is wrapped to receive the state.
            this.state.SetCondition(predicate, () =>
            {
                action(this.state);
            });

            return this;
        }

        public IStateBuilder<T, TParent> Event(string identifier, Action<T> action)
        {
            // The untyped overload registers for EventArgs and ignores the arguments passed in.
            this.state.SetEvent<System.EventArgs>(identifier, args =>
            {
                action(this.state);
            });

            return this;
        }

        public IStateBuilder<T, TParent> Event<TEvent>(string identifier, Action<T, TEvent> action) where TEvent : System.EventArgs
        {
            this.state.SetEvent<TEvent>(identifier, args =>
            {
                action(this.state, args);
            });

            return this;
        }

        public TParent End()
    {
        // At the top level this is the StateMachineBuilder, where Build can be called.
        return this.parentBuilder;
    }
}
}
