/*
 * Adds no behaviour of its own; both overrides only call the base State.
 */
using Magic.StateMachine;

public class PlayerState_Trapped : State
{
    public override void Init()
	{
		base.Init();
	}

	public override void Enter()
	{
		base.Enter();
	}
}
