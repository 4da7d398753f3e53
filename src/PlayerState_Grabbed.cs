/*
 * Holds a character in the grabbed state. Enter turns off its shadow, colliders, damage reception
 * and its own grabbability, and records its z; GetTransitionParam receives the grabber as a
 * Transform or a Photon view id. Each update ends the state if the grabber is gone or no longer in
 * Grab, turns to face the grabber, and counts escape inputs, which end the grab through the
 * grabber's endOfGrab message or an RPC online. Exit restores everything and re-enables the
 * character collider after a delay once it no longer overlaps others.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Helpers;
using VelveTec;

[System.Serializable]
public class PlayerState_Grabbed : Magic.StateMachine.State
{
    PlayerControllerCustom controller;
    /// <summary>
    /// Takes canBeGrabbed from Init until a true value is seen; Exit restores it, since Enter
    /// forces it false.
    /// </summary>
    bool wasGrabbable;
    Transform attacker;
    Custom2DController attackerController;

    /// <summary>
    /// The escape needs more presses than this: with 5, the sixth update with an input ends the
    /// grab.
    /// </summary>
    public int inputToLeaveGrabbed = 5;

    /// <summary>
    /// Updates to wait between flips, so the facing is not flipped every frame.
    /// </summary>
    int flipCD;

    /// <summary>
    /// z on entry, restored on exit because the grabber rewrites z every frame.
    /// </summary>
    float lastZ;

    int inputDone;

    /// <summary>
    /// The state should update a frame when it get entered
    /// </summary>
	public override void Init()
    {
        controller = StateMachine.controllerPlayer;
        if(!wasGrabbable)
        {
            wasGrabbable = controller.FightP.canBeGrabbed;
        }
        flipCD = 0;

        base.Init();
    }

    /// <summary>
    /// The state enters 
    /// </summary>
    public override void Enter()
    {
        controller.Animator.SetBool("Grabbed", true);
        controller.Animator.ResetTrigger("Grabbed_Loose");
        controller.AnimatorPlay("Grabbed");
        controller.FightP.canBeGrabbed = false;
        controller.DisableShadow();
        controller.Fight.AttackColliderOffEvenAlwaysOn();
        controller.transform.rotation = Quaternion.identity;

        lastZ = controller.transform.position.z;
        
        controller.DisableAllPhysCol(false);
        controller.EnableCharacterCollider(false);
        controller.DesactivateDamageReceiver(true);

        inputDone = 0;

        base.Enter();
    }

    /// <summary>
    /// The loop of the state - updating
    /// </summary>
	public override void UpdateState()
    {
        // Ends the state if the grabber is missing, inactive, hidden, invisible or no longer in
        // its Grab state.
        if (!attackerController || !attackerController.gameObject.activeInHierarchy || attackerController.Hidden || attackerController.Invisible || !attackerController.stateMachine.IsStateActive("Grab"))
        {
            controller.Animator.SetTrigger("Grabbed_Loose");
            controller.stateMachine.TransitionTo("NormalMovement");
            return;
        }
        if (inputDone > inputToLeaveGrabbed)
        {
            // Online, the owner broadcasts through the server; offline, the grabber is messaged
            // directly.
            if (PlayerNetSpawner.isOnline && controller.MyPhotonView.isMine)
            {
                controller.MyPhotonView.RPC("EndGrabFromInputRPC", PhotonTargets.AllViaServer);
            }
            else
            { 
                attackerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab);
            }
        }
        controller.RigidB2D.velocity = Vector2.zero;
        //Flip character
        float attackerDir = attackerController.GetSpriteDirection();
        controller.EnableCharacterCollider(false);
        if (flipCD <= 0)
        {
            // Facing the same way as the grabber means facing away, so the character flips, then
            // waits 15 updates.
            if (attackerDir == controller.GetSpriteDirection())
            {
                controller.FlipCharacter(false);
                flipCD = 15;
            }
        }
        else
        {
            flipCD--;
        }
        // After 0.25 seconds, being hit ends the grab.
        if (timeSinceInState > 0.25f && controller.IsAnimatorStateWithTagActive("Hit"))
        {
            attackerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab);
        }
        // Counts each update in which grab, attack, heavy attack or jump reads true.
        inputDone += (controller.inputHandler.GetInputValue(InputType.grab) || controller.inputHandler.GetInputValue(InputType.attack) || controller.inputHandler.GetInputValue(InputType.heavyAttack) || controller.inputHandler.GetInputValue(InputType.jump)) ? 1 : 0;
        if (!controller.IsAnimatorStateWithTagActive("Grabbed"))
        {
            controller.AnimatorPlay("Grabbed");
        }
        base.UpdateState();
    }

    /// <summary>
    /// Only the logic of the state, update physics related stuffs here. 
    /// </summary>
    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

	/// <summary>
	/// The state exits
	/// </summary>
    public override void Exit()
    {
        controller.EnableShadow();
        controller.Animator.SetBool("Grabbed_Run", false);
        controller.Animator.SetBool("Grabbed", false);
        // Restores the grabbability saved in wasGrabbable.
        controller.FightP.canBeGrabbed = wasGrabbable;
        controller.ActivateDamageReceiver();
        controller.EnableAllPhysCol(true);
        attacker = null;
        if (controller.Fight.attackColliderAlwaysOn) {
            controller.Fight.AttackColliderOn(false);
        }
        controller.EnableInputs = true;
        // For fix the z pos of the grabbed enemy
        controller.transform.position = new Vector3(controller.transform.position.x, controller.transform.position.y, lastZ);
        // After one second, the character collider is re-enabled only once it no longer touches
        // the PlayerCharacterCollision or CharacterCollision layers.
        controller.StartCoroutine(ReactivateCollision());
        controller.ActivateDamageReceiver();
        base.Exit();
    }

    public void EndGrabFromInput()
    {
        attackerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab);
    }

    public IEnumerator ReactivateCollision()
    {
        float endWait = 1;
        yield return new WaitForSeconds(endWait);
        controller.EnableCharacterCollider(false);
        int layerToTest = LayerMask.GetMask("PlayerCharacterCollision", "CharacterCollision");
        controller.StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(controller.CharacterCollider.Last(), layerToTest, ReactivateCharacterCol));
    }

    public void ReactivateCharacterCol()
    {
        controller.EnableCharacterCollider(true);
    }

    /// <summary>
    /// Receive a message
    /// </summary>
    /// <param name="enumValue"></param>
    /// <param name="value"></param>
    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {
        
    }

    /// <summary>
    /// Get a parameter at transition, mostly a damage or an animationName
    /// </summary>
    /// <param name="param">parameter</param>
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
        // Offline the grabber arrives as a Transform, online as a view id resolved through
        // PhotonView.Find.
        if (param is Transform)
        {
            attacker = (Transform)param;
            attackerController = attacker.GetComponent<Custom2DController>();
        }
        else if (param is int)
        {
            attacker = PhotonView.Find((int)param).transform;
            attackerController = attacker.GetComponent<Custom2DController>();
        }
        
    }

}
