/// <summary>
/// Builds the big pig's state tree once, after clearing the root's children. The root holds Base,
/// Dead, GhostMode, DisableTemporarily and GodMode, and DisableTemporarily holds Stun and Trapped.
/// Base holds NormalBehavior, whose children are the roll state registered as NormalMovement, the
/// slide and the fast-run transition. The controller is fetched from the same object only when it
/// is unset. A reset restarts the machine in NormalMovement, so that name must stay registered
/// here.
/// </summary>
public class PlayerStateMachine_BigPig : PlayerStateMachine_Generic
{
    public PlayerState_BigPig_Base baseS;
    public PlayerState_BigPig_Roll run;
    public PlayerState_Slide_BigPig slideP;

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();

        if(controller == null)
        {
            controller = GetComponent<PlayerControllerCustom>();
        }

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
        normalBehavior.AddChild(slideP, "Slide");
        normalBehavior.AddChild(fastRunTransition, "FastRunTransition");
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        InitStateMachine("NormalMovement");
    }
}
