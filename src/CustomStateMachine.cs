using Magic.StateMachine;

/// <summary>
/// A state machine whose states are all given by state holders (AdditionalStates) and that starts
/// in firstState. Its states reach their owner through the controllerAI, controllerLight and
/// customBehavior that StateMachine.GlobalInit finds on the object.
/// </summary>
public class CustomStateMachine : StateMachine
{
    [VelveTec.StateName]
    public string firstState;

    public override void StartStateMachine()
    {
        InitStateMachine(firstState);
    }
}
