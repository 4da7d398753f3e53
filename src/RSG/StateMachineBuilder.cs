/*
 * Starts the fluent chain: it owns one empty root State, each State call returns a builder that
 * adds a child to that root, and Build returns the root as the machine. The root is created once
 * per builder, so repeated Build calls return the same object, and states added after a Build call
 * also appear in it.
 */
namespace RSG
{
    public class StateMachineBuilder
    {
        private readonly State rootState;

        public StateMachineBuilder()
        {
            this.rootState = new State();
        }

        public IStateBuilder<T, StateMachineBuilder> State<T>() where T : AbstractState, new()
        {
            return new StateBuilder<T, StateMachineBuilder>(this, this.rootState);
        }

        public IStateBuilder<T, StateMachineBuilder> State<T>(string stateName) where T : AbstractState, new()
        {
            return new StateBuilder<T, StateMachineBuilder>(this, this.rootState, stateName);
        }

        public IStateBuilder<State, StateMachineBuilder> State(string stateName)
        {
            return new StateBuilder<State, StateMachineBuilder>(this, this.rootState, stateName);
        }

        public IState Build()
        {
            return this.rootState;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
