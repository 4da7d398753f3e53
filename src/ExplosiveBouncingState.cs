/*
 * Gives explosive enemies a temporary bouncing phase: Enter applies new rigidbody values and an
 * optional physics material, multiplies the hit-force ratio and stops ground alignment, and Exit
 * undoes each of these and plays the return-to-idle animation. The first physics step that finds a
 * SpawningTarget pushes the body toward it once and then clears the target. UpdateState moves to
 * FightGoNearPlayer after maxTimeInState, on touching ground, or when horizontal speed drops below
 * minXVelocityInState after one second. A Stun cannot take over this state.
 */
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[System.Serializable]
public class ExplosiveBouncingState : State
{
    #region Variables
    //The new behavior.
    public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newRigidBodyValues;
    /// <summary>
    /// Applied in Exit after newRigidBodyValues have been reverted.
    /// </summary>
    public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues normalRigidBodyValues;

    //the link to the AI2DController
    private AI2DController controller;

    public float maxTimeInState = 5;
    public PhysicsMaterial2D physicMatToApply;
    public PhysicsMaterial2D neutralMat;

    /// <summary>
    /// Horizontal speed below which the state ends; this is checked only after one second in the
    /// state.
    /// </summary>
    public float minXVelocityInState = 1;

    public string goToNormalStateAnim = "BouncingToIdle";

    public string bouncingAnim = "Bouncing";
    /// <summary>
    /// Scales the spawn push: force = (SpawningTarget - position) * SpawningSpeed * this.
    /// </summary>
    public float spawningForceMovementMultiplier=100;
    /// <summary>
    /// Multiplied into the controller's receiveForceFromHitsRatio in Enter and divided out in Exit,
    /// so a ratio of 1 becomes 30 and then 1 again.
    /// </summary>
    public float receiveFroceFromHitRatio = 30;
    /// <summary>
    /// Guards the spawn push so it runs once per entry.
    /// </summary>
    bool initDone;
    #endregion
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        controller.colliders.SetActive(true);

        newRigidBodyValues.ApplyChanges(controller.RigidB2D);

        controller.AnimatorCrossFade(bouncingAnim, 0.05f);

        initDone = false;

        if (physicMatToApply)
        {
            foreach (Collider2D col in controller.PhysicColComp)
            {
                if (col)
                {
                    // Each collider is turned off while its material is swapped and then turned on
                    // again.
                    col.enabled = false;
                    col.sharedMaterial = physicMatToApply;
                    col.enabled = true;
                }
            }
        }

        controller.receiveForceFromHitsRatio *= receiveFroceFromHitRatio;

        controller.alignToGround = false;

        base.Enter();
    }

    public override void UpdateState()
    {
        if (timeSinceInState > maxTimeInState || (Mathf.Abs(controller.RigidB2D.velocity.x)<minXVelocityInState&&timeSinceInState>1) || controller.GetIsGrounded())
        {
            StateMachine.TransitionTo("FightGoNearPlayer");
        }
        else
        {
            base.UpdateState();
        }
    }

    public override void FixedUpdateState()
    {
        // Vector3.zero means no spawn target is pending; the target is cleared after use, so the
        // push happens once.
        if (!initDone && controller.SpawningTarget != Vector3.zero)
        {
            initDone = true;


            GameObject enemyCollider = controller.transform.Find("Colliders").gameObject;


            // The child named Colliders is turned on again 0.25 s later only when the controller
            // spawns without colliders.
            if (controller.spawnWithoutColliders)
            {
                controller.RunAfter(() =>
                {
                    enemyCollider.SetActive(true);
                }, 0.25f);
            }

            // Example: a target 2 units to the right, SpawningSpeed 1 and a multiplier of 100 give
            // a force of (200, 0, 0), passed to ApplyForce with 0.1 s.
            Vector3 forceToApply = (controller.SpawningTarget - controller.transform.position) * controller.SpawningSpeed * spawningForceMovementMultiplier;
            controller.StartCoroutine(MagicAnimation.ApplyForce(controller.RigidB2D, forceToApply, 0.1f));
            controller.SpawningTarget = Vector3.zero;
        }

        base.FixedUpdateState();
    }
    public override void Exit()
    {
        controller.alignToGround = true;
        controller.receiveForceFromHitsRatio /= receiveFroceFromHitRatio;

        // The U-turn state is reset and allowed again on the way out.
        controller.PerformUturn = 0;
        controller.CanPerformUturn = true;
        controller.AnimatorPlay(goToNormalStateAnim);
        newRigidBodyValues.RevertLastChanges(controller.RigidB2D);
        normalRigidBodyValues.ApplyChanges(controller.RigidB2D);

        // Every live collider gets neutralMat here, whether or not Enter swapped its material.
        if (controller.PhysicColComp != null)
        {
            foreach (Collider2D col in controller.PhysicColComp)
            {
                if (col)
                {
                    col.enabled = false;
                    col.sharedMaterial = neutralMat;
                    col.enabled = true;
                }

            }
        }
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }

    public override bool CanExitState(string tag)
    {
        if (tag == "Stun")
        {
            return false;
        }
        else
        {
            return base.CanExitState(tag);
        }
    }
}
