/*
 * Builds a demo hierarchical state machine with the fluent builder and drives it every frame, with
 * conditions and events picked at random. FirstState has two child states, NestedStateA and
 * NestedStateB, while SecondState sits beside FirstState under the root. Each state logs its
 * enter, update, event and exit callbacks. Start must build the machine before Update sends it
 * updates and events.
 */
using Magic.Helpers;
using RSG;


using UnityEngine;



public class ExampleFluentStateMachine : MonoBehaviour
{
    public Transform    goal;

    class MyData : AbstractState
    {
        public Vector3 direction;
    }

    IState example2;
	// Use this for initialization
	void Start ()
    {
        // Each End returns the builder one level up: the first two make both nested states
        // children of FirstState, and the next End reaches the machine builder, so SecondState
        // becomes a child of the root.
        example2 = new StateMachineBuilder().

               State<MyData>("FirstState")
                .Enter(state => { MagicDebug.DebugLog("Entered FirstState"); })
                .Update((state, deltaTime) => { MagicDebug.DebugLog("Updating FirstState "+Time.time); })
                .Event("MyEvent", state => { MagicDebug.DebugLog("MyEvent triggered in FirstState"); })
                .Condition(RandomBool, state => {
                    MagicDebug.DebugLog("FirstState Condition 1 = true, PushState : nestedStateA");
                    // PushState is called on FirstState itself, whose children are the two nested
                    // states.
                    state.PushState("NestedStateA"); })

                .Condition(RandomBool, state =>
                {
                    MagicDebug.DebugLog("FirstState Condition 2 = true, changeState to SecondState");
                    // FirstState's parent is the root built here, so the target name is one of the
                    // root's children.
                    state.Parent.ChangeState("SecondState");
                })
                .Exit(state => { MagicDebug.DebugLog("Exited FirstState"); })
                 
               .State<MyData>("NestedStateA")
                .Enter(state => MagicDebug.DebugLog("Entered NestedStateA"))
                .Condition(RandomBool, state => state.Parent.PushState("NestedStateB"))
                .Condition(RandomBool, state => state.Parent.PopState())
                .Exit(state => MagicDebug.DebugLog("Exited NestedStateA"))
               .End()
               .State<MyData>("NestedStateB")
                .Enter(state => MagicDebug.DebugLog("Entered NestedStateB"))
                .Update((state, deltaTime) => MagicDebug.DebugLog("Updating NestedStateB"))
                .Condition(RandomBool, state => state.Parent.PopState())
                .Exit(state => MagicDebug.DebugLog("Exited NestedStateB"))
               .End()
               .End()
               .State<MyData>("SecondState")
                .Enter(state => { MagicDebug.DebugLog("Entered SecondState"); })
                .Condition(RandomBool, state => {
                    MagicDebug.DebugLog("Condition SecondState : changeState to FirstState");
                    state.Parent.ChangeState("FirstState"); }
                )
                .Event("MyEvent", state => { MagicDebug.DebugLog("MyEvent triggered in SecondState"); })
                .Exit(state => { MagicDebug.DebugLog("Exited SecondState"); })
                
             .End().Build();
        // Enters FirstState as the starting state.
        example2.ChangeState("FirstState");

    }


    // Update is called once per frame
    void Update () {
		example2?.Update(Time.deltaTime);
        // Random.value lies in [0, 1], so the event fires in about one frame in ten.
        if (Random.value > 0.9f)
        {
            MagicDebug.DebugLog("TRIGGER EVENT");
            example2.TriggerEvent("MyEvent");
        }
    }
    bool RandomBool()
    {
        // Every condition passes with about even odds each time it is checked.
        var value = Random.value > 0.5f;
        return value;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if(collider.transform==goal)
        {
            example2.TriggerEvent("TargetReached");
        }
    }

}
