/*
 * Holds the inflatable pig's base state, which lets the player leave the transformation. A grab,
 * attack or heavy attack press while time runs, or a ReceivedHit message, sets goOutOnNextFrame.
 * The actual exit waits until neither the transform-in nor the transform-out transition is
 * running, so a request made mid-transition is kept rather than dropped. Enter sets the fight's
 * attack value and clears any pending request.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using Rewired;

[Serializable]
public class PlayerState_InflatablePig_Base : State
{
    /// <summary>
    /// Attack value pushed to the fight component on each Enter.
    /// </summary>
    public float attackValue = 3;

    private PlayerStateMachine_Generic playerStatemachine;

    private bool goOutOnNextFrame = false;

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        // Skips setting the value when the machine, the controller or the fight is missing.
        if(playerStatemachine && playerStatemachine.controller  && playerStatemachine.controller.Fight)
        {
            playerStatemachine.controller.Fight.SetCurrentAttackValue(attackValue);
        }
        goOutOnNextFrame = false;

        base.Enter();
    }

    public override void UpdateState()
    {
        if (PauseManager.IsTimePaused == false)
        {
            if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab, DisabledType.none) || playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none) || playerStatemachine.controller.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none))
            {
                // A press during the transform-out transition does not queue another exit.
                if(!playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
                {
                    goOutOnNextFrame = true;
                }
            }
        }

        // Whenever the TransformIn animation is found playing, it is replaced by Falling.
        if (playerStatemachine.controller.IsAnimatorStateWithNameActive("TransformIn"))
        {
            playerStatemachine.controller.AnimatorPlay("Falling");
        }

        if (goOutOnNextFrame && !playerStatemachine.controller.transformationManager.IsInTransitionTransform_In && !playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
        {
            playerStatemachine.controller.GoOutOfTransformation();
            goOutOnNextFrame = false;
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {

        // Only ReceivedHit is handled. Other messages are ignored and base.ReceiveMessage is not
        // called.
        var message = (PlayerStateMachineMessage)enumValue;

        switch (message)
        {
            case PlayerStateMachineMessage.ReceivedHit:
                goOutOnNextFrame = true;
                break;
        }
    }

    public override void FixedUpdatePlayerIAState()
    {
        base.FixedUpdatePlayerIAState();

        // The AI holds the power-up button while the transformation wants it held and the time
        // spent in this state is below the AI's maximum.
        if (playerStatemachine.controller.transformationManager.holdButton && timeSinceInState < playerStatemachine.controller.playerAI.maxTimeInPowerup)
        {
            playerStatemachine.controller.inputHandler.SetInputValue(InputType.powerUpHold, true);
        }
    }
}
