/*
 * A scripted run that takes an enemy's control away and drives it sideways, using a
 * FastRunTransitionParam received through GetTransitionParam. With exitWhenReachingTarget set,
 * each physics step runs toward a target: the follow target plus an offset, or else a fixed point.
 * The run ends in NormalMovement when the enemy comes within tolerance, overshoots, or has run for
 * 60 seconds. Otherwise it only chases the follow target while farther away than the tolerance.
 * Exit sets facing, turns toward the nearest spawned player by X, and gives input back only if it
 * was on at entry.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.StateMachine;

public class EnemyGroundFastRunTransition : State
{
    /// <summary>
    /// Supplied through GetTransitionParam; Enter dereferences it, so every transition here must
    /// pass one.
    /// </summary>
    private FastRunTransitionParam fastRunTransitionParam;

    private AI2DController controller;

    /// <summary>
    /// Starting X, used to detect that the enemy has run past the target.
    /// </summary>
    private float initialX;

    /// <summary>
    /// Limit in seconds of accumulated fixed time.
    /// </summary>
    private const float MAX_DURATION = 60;
    private float startedSince;
    private bool needToEnableInput;

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        // Inputs are switched back on in Exit only if they were on here.
        needToEnableInput = controller.EnableInputs;
        controller.EnableInputs = false;
        controller.AlwaysUpdateDesiredSpeedX = true;
        controller.IsJumping = false;

        initialX = controller.transform.position.x;
        controller.ResetTarget();
        controller.SetAlwaysFace(false);
        controller.SetTarget((Vector3) fastRunTransitionParam.target);
        startedSince = 0;
        
        base.Enter();
    }

    public override void UpdateState()
    {
        if (fastRunTransitionParam.exitWhenReachingTarget)
        {
            Vector2 finalTarget = fastRunTransitionParam.followTarget
                ? (Vector2) fastRunTransitionParam.followTarget.position + fastRunTransitionParam.followOffset
                : fastRunTransitionParam.target;

            // Example: start X 0, target X 10 and tolerance 0.5 exits at X 9.6, since 0.4 < 0.5.
            // It also exits at X 10.2 after an overshoot, since 10 < 10.2.
            if (Mathf.Abs(finalTarget.x - controller.transform.position.x) < fastRunTransitionParam.tolerance
                || Mathf.Abs(initialX - finalTarget.x) < Mathf.Abs(initialX - controller.transform.position.x))
            {
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Mask of the controller's ground layer plus the OnlyPlayerGround layer.
        int groundLayer = (1 << controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));

        if (fastRunTransitionParam.exitWhenReachingTarget)
        {
            Vector2 finalTarget = fastRunTransitionParam.followTarget
                ? (Vector2) fastRunTransitionParam.followTarget.position + fastRunTransitionParam.followOffset
                : fastRunTransitionParam.target;

            // Mathf.Sign gives -1 or 1 (1 when already level), which is then scaled by speedRatio;
            // its absolute value is the movement strength.
            float pseudoInputX = Mathf.Sign(finalTarget.x - controller.transform.position.x);

            pseudoInputX *= fastRunTransitionParam.speedRatio;

            controller.CanChooseToMove = true;
            controller.SetFaceTarget(finalTarget);
            controller.SetTarget(finalTarget);
            controller.MeshDirectionChoose(pseudoInputX);
            controller.NormalMovement(groundLayer,  Mathf.Abs(pseudoInputX));
            // The time is checked before it is incremented, so the run ends on the first step
            // after 60 seconds have accumulated.
            if (startedSince > MAX_DURATION)
            {
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
            startedSince += Time.fixedDeltaTime;
        }
        else if (fastRunTransitionParam != null && fastRunTransitionParam.followTarget != null)
        {
            float pseudoInputX = Mathf.Sign((fastRunTransitionParam.followTarget.position + (Vector3)fastRunTransitionParam.followOffset).x - controller.transform.position.x);


            pseudoInputX *= fastRunTransitionParam.speedRatio;

            controller.ResetTarget();
            controller.SetAlwaysFace(false);
            // The tolerance test uses the follow target without the offset, while the movement
            // target includes it.
            if(Mathf.Abs((fastRunTransitionParam.followTarget.position).x - controller.transform.position.x) > fastRunTransitionParam.tolerance)
            {
                controller.SetTarget(fastRunTransitionParam.followTarget.position + (Vector3)fastRunTransitionParam.followOffset);

                controller.NormalMovement(groundLayer, Mathf.Abs(pseudoInputX));
            }
            else
            {
                // Within tolerance, the enemy targets its own position and holds still.
                controller.SetTarget(controller.transform.position);
            }
        }
        else
        {
            controller.SetTarget(controller.transform.position);
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // A non-zero directionAtEnd sets the facing by its sign only.
        if (fastRunTransitionParam.directionAtEnd != 0)
            controller.MeshDirectionChoose(Mathf.Sign(fastRunTransitionParam.directionAtEnd));
        var players = PlayerNetSpawner.SpawnedPlayers;
        if(players.Count > 0)
        {
            // After sorting by X distance, the first player is the closest horizontally.
            VelveTec.TordeLinGeometry.SortControllersClosestOnlyX(ref players, controller.transform.position.x);
            var player = players.FirstOrDefault();
            controller.SetFaceTarget(player.GetPosition());
        }
        controller.ResetTarget();
        controller.AlwaysUpdateDesiredSpeedX = false;
        if (needToEnableInput)
        {
            controller.EnableInputs = true;
        }
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        base.ReceiveMessage(enumValue);
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
        if (param is FastRunTransitionParam)
        {
            fastRunTransitionParam = (FastRunTransitionParam) param;
        }
    }

    public override bool TransitionOverride(string tag)
    {
        // The incoming tag is dropped and the base is always asked with an empty tag.
        return base.TransitionOverride(string.Empty);
    }
}
