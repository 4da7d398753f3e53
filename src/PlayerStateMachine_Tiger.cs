/*
 * Extends the generic player tree for the tiger after the base start: adds the tiger base and
 * transformation, then attack, run, dash and slide under normal behavior, and starts in
 * NormalMovement.
 */
using Magic.StateMachine;

public class PlayerStateMachine_Tiger : PlayerStateMachine_Generic
{
	public PlayerState_Tiger_Run tigerRun;

	public PlayerState_Dash dash;

	public PlayerState_Tiger_Base tigerBase;

	public PlayerState_Slide_Tiger slideT;

	private PlayerState_Attack attack = new PlayerState_Attack();

	public override void StartStateMachine()
	{
		base.StartStateMachine();
		controller = GetComponent<PlayerControllerCustom>();
		baseState.AddChild(tigerBase, "Base");
		tigerBase.AddChild(transformation, "Transform");
		normalBehavior.AddChild(attack, "Attack");
		// Where a state tagged NormalMovement or Slide already exists, AddChild swaps these into
		// its slot instead of appending.
		normalBehavior.AddChild(tigerRun, "NormalMovement");
		normalBehavior.AddChild(dash, "Dash");
		normalBehavior.AddChild(slideT, "Slide");
		InitStateMachine("NormalMovement");
	}
}
