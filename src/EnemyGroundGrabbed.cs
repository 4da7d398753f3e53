/*
 * Holds an enemy while another character grabs it. Enter takes it out of combat and physics,
 * UpdateState keeps it still and facing the grabber, and Exit restores what Enter changed. The
 * grabber's Transform arrives through GetTransitionParam, and its Custom2DController is cached for
 * the facing check, so that parameter must arrive before UpdateState runs. The z position saved on
 * Enter is written back on Exit, and the canBeGrabbed value captured in Init is restored on Exit.
 */
using System;
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

public class EnemyGroundGrabbed : Magic.StateMachine.State
{
    private AI2DController controller;
    /// <summary>
    /// Captured once in Init, not on each Enter, so Exit always restores the initial grabbable
    /// setting.
    /// </summary>
    private bool wasGrabbable;

    private Transform attacker;
    /// <summary>
    /// Counts UpdateState calls, not seconds.
    /// </summary>
    private int flipCD;
    /// <summary>
    /// z saved on Enter so Exit can put the enemy back on its original depth.
    /// </summary>
    private float lastZ;
    
    public Custom2DController attackerController { get; set; }

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        wasGrabbable = controller.FightE.canBeGrabbed;
        flipCD = 0;
        base.Init();
    }

    public override void Enter()
    {
        controller.Animator.SetBool("Grabbed", true);

        controller.Animator.ResetTrigger("Grabbed_Loose");

        controller.AnimatorPlay("Grabbed");

        // Prevents a second grab while this one lasts.
        controller.FightE.canBeGrabbed = false;

        controller.DesactivateDamageReceiver(true);

        controller.DisableShadow();

        controller.Fight.AttackColliderOffEvenAlwaysOn();

        controller.transform.rotation = Quaternion.identity;
        lastZ = controller.transform.position.z;
        controller.DisableAllPhysCol();
        
        if (controller.characterCollider)
        {
            controller.RevertCharacterCollision();
        }
        base.Enter();
    }

    public override void UpdateState()
    {
        //force to stay static
        controller.RigidB2D.velocity = Vector2.zero;

        float attackerDir = attackerController.GetSpriteDirection();

        // Flips whenever the enemy faces the same way as the grabber, so the two face each other;
        // the 15-update cooldown stops repeated flipping while directions settle.
        if (flipCD <= 0)
        {
            if (attackerDir == controller.GetSpriteDirection())
            {
                controller.FlipCharacter();
                flipCD = 15;
            }
        }
        else
        {
            flipCD--;
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.EnableShadow();

        controller.Animator.SetBool("Grabbed_Run", false);
        controller.Animator.SetBool("Grabbed", false);
        
        controller.FightE.canBeGrabbed = wasGrabbable;
        controller.ActivateDamageReceiver();
        controller.EnableAllPhysCol(true);

        attacker = null;

        // An attack collider meant to be always on is switched back on, since Enter forced it off.
        if (controller.Fight.attackColliderAlwaysOn)
        {
            controller.Fight.AttackColliderOn();
        }

        controller.transform.position = new Vector3(controller.transform.position.x, controller.transform.position.y, lastZ);

        // Character collision is reapplied by a coroutine only once the last physics collider no
        // longer touches the mask. The mask holds the player character collision layer, plus
        // CharacterCollision in game modes that imply PvP.
        if (controller.characterCollider)
        {
            int maskEnemy = !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? 1 << LayerMask.NameToLayer("PlayerCharacterCollision") :
                (1 << LayerMask.NameToLayer("PlayerCharacterCollision")) | (1 << LayerMask.NameToLayer("CharacterCollision"));
            controller.StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(controller.PhysicColComp.LastCustom<Collider2D>(), maskEnemy, controller.ApplyCharacterCollision));
        }
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);

        if (param is Transform)
        {
            this.attacker = ((Transform) param);
            this.attackerController = attacker.GetComponent<Custom2DController>();
        }
    }

    /// <summary>
    /// A stun cannot interrupt the grab; other tags defer to the base rule.
    /// </summary>
    public override bool CanExitState(string nextStateTag)
    {
        switch (nextStateTag)
        {
            case "Stun":
                return false;
        }

        return base.CanExitState(nextStateTag);
    }
}
