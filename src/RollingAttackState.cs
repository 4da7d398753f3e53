/*
 * Runs an enemy's rolling charge: a preparation animation plays, then an attack is armed with its
 * collider forced on and the body is driven forward at a multiple of its run speed. The roll ends
 * when a timer runs out or, if goOutWhenWallFront is set, when a wall is in front. Enter resets
 * the progress flags, UpdateState moves from preparation to rolling, FixedUpdateState pushes the
 * body only while rolling, and Exit undoes what the roll start changed. The slope settings saved
 * in private fields when rolling starts are restored in Exit, so those two steps must stay paired.
 * Ending the roll spawns an impact effect, pushes the body back and hands over to the
 * "RollingStun" state.
 */
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RollingAttackState : State
{
    #region Parameters (public)
    [Header("Attack")]
    public EnemyAttackSetType attackSetIn;
    public int attackIndexIn;

    [Header("Behavior")]
    public float preparationDuration = 2.5f;
    public float rollingDuration = 4.0f;
    public float runSpeedRatio = 2.0f;
    public float forceOnHitWall = 1000;
    public float forceOnHitWallDuration = 0.5f;
    public float timeBeforeCanBeUturnByHit = 1.0f;
    public bool goOutWhenWallFront = true;

    [Header("Animations")]
    public string animPreparation;
    public string animRolling;

    public string eventSoundStartRolling;
    [Header("Sounds")]
    public float startSoundDelay = 1.5f;
    public string eventSoundStopRolling;

    [Header("Fxs")]
    [FxName]
    public string fxOnHitWall;
    #endregion Parameters (public)


    #region Parameters (private)
    AI2DController controller;
    bool moveStarted;
    float timeSinceRolling;
    float lastAlignToGroundSpeed;
    float lastMaxSlopeAngle;
    bool soundFired;
    #endregion Parameters (private)

    /// <summary>
    /// Builds a new list on every read, holding only the wall-hit effect name.
    /// </summary>
    public override List<string> FxReferences => new List<string> { fxOnHitWall };

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        controller.AnimatorPlay(animPreparation);

        // Exit reads these flags to know which cleanups apply, so they must be cleared on every
        // entry.
        moveStarted = false;
        timeSinceRolling = 0;
        soundFired = false;

        base.Enter();
    }


    public override void UpdateState()
    {
        // Timed from state entry, not from roll start: with the defaults the start sound plays at
        // 1.5 s while the roll begins at 2.5 s.
        if (!soundFired && timeSinceInState > startSoundDelay)
        {
            soundFired = true;
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(eventSoundStartRolling, controller.AnimationEventHandler.eventSound.gameObject, "Start Rolling attack state");
        }
        if (!moveStarted)
        {
            // When preparation ends the attack is chosen and armed, and the current slope settings
            // are saved before they are overwritten with 15 and 360; Exit restores the saved
            // values.
            if (timeSinceInState > preparationDuration)
            {
                controller.FightE.ChooseAttack(attackIndexIn, (int)attackSetIn);
                controller.FightE.InitAttack(false);
                controller.FightE.AttackColliderOn(false, false); //Force attack collider enabled
                moveStarted = true;
                lastAlignToGroundSpeed = controller.alignToGroundSpeed;
                lastMaxSlopeAngle = controller.maxSlopeAngle;
                controller.alignToGroundSpeed = 15f;
                controller.maxSlopeAngle = 360;
                if(controller.WallFrontComp)
                {
                    // The wall-front check keeps the slope limit from before the roll; Exit sets
                    // this override back to 0.
                    controller.WallFrontComp.overrideMaxSlopeAngle = lastMaxSlopeAngle;
                }
                controller.AnimatorPlay(animRolling);
            }
        }
        else
        {
            // With the defaults the roll lasts 4 s after it starts, so it ends about 6.5 s after
            // entry unless a wall in front ends it early.
            if (timeSinceRolling > rollingDuration || goOutWhenWallFront && controller.WallFront)
            {
                FxSpawner.SpawnFx(fxOnHitWall, controller, true);
                // The push goes up and against the facing side: facing right (sprite direction 1)
                // on an upright body gives (up + (-1, 0)) * 1000, applied for 0.5 s.
                controller.StartCoroutine(TordeLinAnimation.ApplyForce(controller, (controller.transform.up + Vector3.right * -controller.GetSpriteDirection()) * forceOnHitWall, forceOnHitWallDuration));
                StateMachine.TransitionTo("RollingStun");
                return;
            }
            // This counter advances only after the roll has started, so it measures rolling time
            // alone.
            timeSinceRolling += Time.deltaTime;
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {

        // During preparation nothing moves; while rolling, a fresh parameter set is built each
        // fixed step, with horizontal input equal to the facing side and speeds scaled by
        // runSpeedRatio.
        if (moveStarted)
        {
            var move = new MovementUtility.MouvementParameters();

            move.horizontal = controller.GetSpriteDirection();
            move.controller = controller;
            move.run = true;
            move.rigidB2D = controller.RigidB2D;
            move.maxSlopeAngle = 360;
            move.direction = controller.GetSpriteDirection();
            move.isJumping = false;
            move.xDirectionChangeMalusRatioInJump = 1;
            move.runSpeed = controller.RunSpeed * runSpeedRatio;
            move.maxRunSpeedX = controller.MaxRunSpeedX * runSpeedRatio;
            move.maxSpeedY = controller.maxSpeedY;
            move.maxWalkSpeedX = controller.RunSpeed * runSpeedRatio;
            move.walkSpeed = controller.MaxRunSpeedX * runSpeedRatio;

            move.compensateSlopeRatio = controller.compensateSlopeRatio;
            move.compensateSlopeYRatio = controller.compensateSlopeYRatio;
            move.slopeChecks = controller.slopeChecks;
            move.slopeRatioPerAngle = controller.slopeRatioPerAngle;
            move.useRaycast = !controller.noRaycastSlopesHandling;
            move.shouldNotMove = false;
            move.raycastDist = 10.0f;
            move.overrideDir = Vector2.zero;

            MovementUtility.AddForceX(ref move, false, 1 << controller.groundLayer, controller.GetIsGrounded());
        }
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // The stop sound is paired with the start sound, so it plays only if the start sound
        // fired.
        if(soundFired)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(eventSoundStopRolling, controller.AnimationEventHandler.eventSound.gameObject, "End of Rolling attack state ");
        }
        // Leaving during preparation touches no collider or slope setting, because none was
        // changed yet.
        if(moveStarted)
        {
            controller.FightE.AttackColliderOff();

            controller.alignToGroundSpeed = lastAlignToGroundSpeed;
            controller.maxSlopeAngle = lastMaxSlopeAngle;
            if (controller.WallFrontComp)
            {
                controller.WallFrontComp.overrideMaxSlopeAngle = 0;
            }
        }

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    // Used to override a transition for one frame (For example to go to "AfterHit" intead Stun once)
    public override bool TransitionOverride(string tag)
    {

        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        // A stun request cannot interrupt the roll.
        if(tag == "Stun")
        {
            return false;
        }
        return base.CanExitState(tag);
    }
}
