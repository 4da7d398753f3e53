/// <summary>
/// Builds this player's state tree once and restarts it in NormalMovement. DoItOnlyOnce runs the
/// base setup, fetches the controller if missing, then, guarded by alreadyDone, clears the root and
/// attaches the base, dead, ghost, disable and god-mode branches. Stun and trapped go under
/// disable, and the fly state, slide and fast-run transition go under normal behavior.
/// ResetStateMachine and re-enabling after setup both return to NormalMovement.
/// </summary>
public class PlayerStateMachine_InflatablePig : PlayerStateMachine_Generic
{
	public PlayerState_InflatablePig_Base baseS;
	public PlayerState_InflatablePig_Fly run;

	private bool alreadyDone;

	public override void DoItOnlyOnce()
	{
		base.DoItOnlyOnce();
		if (controller == null)
		{
			controller = GetComponent<PlayerControllerCustom>();
		}
		if (!alreadyDone)
		{
			alreadyDone = true;
			rootState.ClearChilds();
			rootState.AddChildAndClear(baseS, "Base");
			rootState.AddChild(dead, "Dead");
			rootState.AddChild(ghost, "GhostMode");
			rootState.AddChild(disableTemporarily, "DisableTemporarily");
			rootState.AddChild(godMode, "GodMode");
			disableTemporarily.AddChild(stun, "Stun");
			disableTemporarily.AddChild(trapped, "Trapped");
			baseS.AddChild(normalBehavior, "NormalBehavior");
			normalBehavior.AddChild(run, "NormalMovement");
			normalBehavior.AddChild(slide, "Slide");
			normalBehavior.AddChild(fastRunTransition, "FastRunTransition");
		}
	}

	public override void ResetStateMachine()
	{
		base.ResetStateMachine();
		InitStateMachine("NormalMovement");
	}

	public void OnEnable()
	{
		if (globalInit && alreadyDoneResetStateMachine)
		{
			TransitionTo("NormalMovement");
		}
	}
}
