/*
 * Holds a player with inputs disabled and gives control back on exit. The state can only be left
 * for NormalMovement or Dead.
 */
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_Puppet : State
{
    private PlayerStateMachine_Generic playerSM;

    public override void Init()
    {
        playerSM = (PlayerStateMachine_Generic)StateMachine;
        base.Init();
    }

    public override void Enter()
    {
        playerSM.controller.EnableInputs = false;
        base.Enter();
    }

    public override void Exit()
    {
        playerSM.controller.EnableInputs = true;
        base.Exit();
    }

    public override bool CanExitState(string nextStateTag)
    {
        // Any other requested tag is refused before the base rule is consulted.
        if(nextStateTag != "NormalMovement" && nextStateTag != "Dead")
        {
            return false;
        }
        return base.CanExitState(nextStateTag);
    }
}
