/*
 * Runs a looping attack that ends after a random time or when the attack animation stops. Enter
 * picks the loop attack, crossfades into its intro and freezes animation-driven movement. It also
 * raises the drag and can turn the enemy toward the first listed player while locking further
 * flips. UpdateState scales movement by the attack's curves and later switches on an optional
 * object. FixedUpdateState watches the "Attack" tag and starts the exit animation after the drawn
 * duration. Exit restores drag, ratios, flipping and the collider layer. While active, the state
 * refuses to give way to "Stun".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class EnemyFlyingLoopAttackState : State
{
    private AI2DController controller;
    
    /// <summary>
    /// Set once an "Attack"-tagged animation is seen; the later end of that tag closes the state.
    /// </summary>
    private bool startedAttackAnim;

    private float normalXMovementRatio;
    private float normalYMovementRatio;
    
    [Range(0f, 100f)]
    public float minDuration = 2.5f;
    [Range(0f, 100f)]
    public float maxDuration = 5f;
    
    public GameObject goToActivateDuringLoop;
    public float timeBeforeActivation = 1f;
    float totalDuration;
    float timeSinceStarted;
    bool startedOutAnim;
    bool startedGoToActivate = false;
    /// <summary>
    /// Counts only while the attack animation plays, so the activation delay starts from the attack
    /// itself, not from Enter.
    /// </summary>
    float timeSinceEnter = 0;

    float lastDrag;
    public float setDragTo = 10f;
    
    public bool shouldFlipToNearestPlayer = true;

        public override void Init()
        {
            controller = StateMachine.controllerAI;
            base.Init();
        }

    public override void Enter()
    {
        timeSinceEnter = 0;
        startedGoToActivate = false;
        
        startedAttackAnim = false;

        controller.CanChooseToMove = false;
        controller.IsJumping = false;
        controller.SetAlwaysFace(false);
        controller.ResetTarget();

        controller.FightE.ChooseLoopAttack();
        controller.AnimatorCrossFade("EnterLoopAttack", 0.15f);

        // The saved ratios act as base values that the attack's movement curves scale in
        // UpdateState.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        controller.CurrentXAnimMovementRatio = 0;
        controller.CurrentYAnimMovementRatio = 0;

        startedOutAnim = false;
        timeSinceStarted = 0;
        // Example: a draw of 3.2 starts "ExitLoopAttack" after 3.2 s. The state ends when the
        // "Attack" tag then goes away.
        totalDuration = UnityEngine.Random.Range(minDuration, maxDuration);

        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            // The enemy's physics collider moves to the "Enemy" layer for the attack's length;
            // Exit puts it back.
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");
        }

        // The previous drag is kept so Exit can restore it.
        lastDrag = controller.RigidB2D.drag;
        controller.RigidB2D.drag = setDragTo;

        if (shouldFlipToNearestPlayer)
        {
            List<Custom2DController> playersList = null;
            controller.GetplayersList(ref playersList);

            if (playersList != null && playersList.Count > 0)
            {
                // Only the first list entry is used. If the sprite faces away, it turns, and then
                // flipping is locked until Exit.
                float flipSign = Mathf.Sign(playersList[0].transform.position.x - controller.transform.position.x);
                if (controller.GetSpriteDirection() != flipSign)
                {
                    controller.FlipCharacter(false);
                }
                
                controller.SetCanFlipCharacter(false);
            }
        }
        
        base.Enter();
    }

    public override void UpdateState()
    {
        if (startedAttackAnim)
        {
            // A curve with no keys leaves that axis's ratio unchanged, at 0 from Enter.
            if (controller.FightE.CurrentAttack.xMovement.length > 0)
            {
                controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
            }
            if (controller.FightE.CurrentAttack.yMovement.length > 0)
            {
                controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
            }

            // Once the object is on, the timer stops advancing.
            if (!startedGoToActivate && timeSinceEnter > timeBeforeActivation)
            {
                startedGoToActivate = true;
                goToActivateDuringLoop.SetActive(true);
            }
            else
            {
                timeSinceEnter += Time.deltaTime;
            }
        }
        
        // A wall in front ends the loop at once, through the "AfterAttack" tag.
        if (controller.WallFront)
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
        {
            startedAttackAnim = true;
        }
        if (startedAttackAnim && !controller.IsAnimatorStateWithTagActive("Attack"))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so this counts in
        // fixed-step seconds.
        timeSinceStarted += Time.deltaTime;
        // The startedOutAnim flag makes the exit crossfade happen once. The state then waits for
        // the "Attack" tag to end.
        if (!startedOutAnim && timeSinceStarted > totalDuration)
        {
            startedOutAnim = true;
            
            goToActivateDuringLoop.SetActive(false);
            controller.AnimatorCrossFade("ExitLoopAttack", 0.15f);
        }
        
		base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.CanChooseToMove = true;
        // The ratios are set to 1, not to the values saved in Enter.
        controller.CurrentXAnimMovementRatio = 1f;
        controller.CurrentYAnimMovementRatio = 1f;
        controller.SetCanFlipCharacter(true);
        controller.RigidB2D.drag = lastDrag;

        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            //Avoid collider coinciding with character layer again
            var layerMask = SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ?
                (1 << LayerMask.NameToLayer("CharacterCollision")) | (1 << LayerMask.NameToLayer("PlayerCharacterCollision")) :
                1 << LayerMask.NameToLayer("PlayerCharacterCollision");
            
            // The coroutine gets the first physics collider, the mask and the action that puts the
            // collider back on "CharacterCollision". In PvP modes the mask includes both character
            // layers.
            controller.StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(
                controller.PhysicColComp.FirstOrDefault(),
                layerMask, () =>
                {
                    controller.physicCol.gameObject.layer = LayerMask.NameToLayer("CharacterCollision");
                }));
        }
        
        // If the attack animation is still playing when the state is left, it is crossfaded to
        // "Idle".
        if (controller.IsAnimatorStateWithTagActive("Attack"))
            controller.AnimatorCrossFade("Idle", 0.15f);
        goToActivateDuringLoop.SetActive(false);
        controller.Fight.AttackColliderOff();
        

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        
    }

    public override bool TransitionOverride(string tag)
    {
		// Returns true for every tag.
		return true;
    }

    public override bool CanExitState(string nextStateTag)
    {
        // Every other tag goes to the base check.
        if (nextStateTag == "Stun")
        {
            return false;
        }

        return base.CanExitState(nextStateTag);
    }
}
