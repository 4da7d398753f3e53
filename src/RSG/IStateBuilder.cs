// RSG Fluent State Machine's builder interface (the library's file is not in the repository; it names
// RSG.State, declared in src/RSG/State.cs, so it is written here rather than with the stand-ins).
using System;

namespace RSG
{
    /// <summary>The fluent builder of one state (implemented by src/RSG/StateBuilder.cs).</summary>
    public interface IStateBuilder<T, TParent> where T : AbstractState, new()
    {
        IStateBuilder<NewStateT, IStateBuilder<T, TParent>> State<NewStateT>() where NewStateT : AbstractState, new();

        IStateBuilder<NewStateT, IStateBuilder<T, TParent>> State<NewStateT>(string name) where NewStateT : AbstractState, new();

        IStateBuilder<State, IStateBuilder<T, TParent>> State(string name);

        IStateBuilder<T, TParent> Enter(Action<T> onEnter);

        IStateBuilder<T, TParent> Exit(Action<T> onExit);

        IStateBuilder<T, TParent> Update(Action<T, float> onUpdate);

        IStateBuilder<T, TParent> Condition(Func<bool> predicate, Action<T> action);

        IStateBuilder<T, TParent> Event(string identifier, Action<T> action);

        IStateBuilder<T, TParent> Event<TEvent>(string identifier, Action<T, TEvent> action) where TEvent : EventArgs;

        TParent End();
    }
}
