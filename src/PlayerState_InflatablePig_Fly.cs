/*
 * Drives the inflatable pig's flight. Every physics step pushes it upward with a fixed vertical
 * input of 1, while horizontal input steers it. The move-faster button, outside transform
 * transitions, gives an upward impulse, spawns an effect, plays a sound, hides toEnableDisable and
 * starts a short deflate. A Deflate message instead pushes the pig down and starts the same
 * deflate. UpdateDeflate shrinks ScaleRatio along deflateScaleCurve over
 * intermediateDeflateDuration, never going below minDeflateScale. Enter stores the rigidbody's
 * drag and applies linearDrag, and Exit restores the stored value.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using Rewired;
using Magic.Helpers;

[Serializable]
public class PlayerState_InflatablePig_Fly : State
{
    /// <summary>
    /// Upward speed target; it is multiplied by mass together with the horizontal force.
    /// </summary>
    public float YSpeed = 10f;

    /// <summary>
    /// Length in seconds of one deflate step.
    /// </summary>
    public float intermediateDeflateDuration = 0.1f;

    public AnimationCurve deflateScaleCurve;

    /// <summary>
    /// Largest scale drop in one step; it is weighted by the curve value.
    /// </summary>
    public float intermediateDeflateScale = 0.1f;

    public float deflateVerticalPushForce = 1;

    /// <summary>
    /// Lower bound for ScaleRatio while deflating.
    /// </summary>
    public float minDeflateScale = 0.5f;

    public float MoveFasterVerticalPushForce = 20;

    [Header("Sound")]

    public string deflateSoundEvent = "PC_SpecialSkill_4";

    [CharacterFxName]
    public string fxOnMoveFaster;

    [ActionIdProperty(typeof(RewiredActions))]
    public int moveFasterAction;

    public float linearDrag = 1;

    public GameObject toEnableDisable;

    /// <summary>
    /// ScaleRatio captured when a deflate step starts; the curve contribution is subtracted from
    /// it.
    /// </summary>
    private float intermediateScale;

    private float deflateEllapsedTime = 0;

    private bool needDeflate = false;

    /// <summary>
    /// Drag value from before Enter, restored in Exit.
    /// </summary>
    private float oldLinearDrag;

    private PlayerStateMachine_Generic playerStatemachine;

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.EnableCharacterColliderWhenPossible();
        playerStatemachine.controller.EnableAllPhysCol();
        // Scale is reset to full on every entry, so earlier deflates do not carry over.
        playerStatemachine.controller.ScaleRatio.value = 1;
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        playerStatemachine.controller.PerformUturn = 0;
        playerStatemachine.controller.EnableInputs = true;
        oldLinearDrag = playerStatemachine.controller.RigidB2D.drag;
        playerStatemachine.controller.RigidB2D.drag = linearDrag;
        deflateEllapsedTime = 0f;

        if (toEnableDisable)
        {
            toEnableDisable.SetActive(true);
        }

        base.Enter();
    }
    public override void UpdateState()
    {
       
        if (!playerStatemachine.controller.transformationManager.IsInTransitionTransform_In &&
            !playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out && playerStatemachine.controller.PlayerInput.GetButtonDown(moveFasterAction))
        {
            needDeflate = true;
            // The impulse is scaled by mass, like the other forces in this state.
            playerStatemachine.controller.AddForceToRigidBodyImpulse(Vector2.up * MoveFasterVerticalPushForce * playerStatemachine.controller.RigidB2D.mass);

            if(fxOnMoveFaster != string.Empty)
            {
                FxSpawner.SpawnFx(fxOnMoveFaster, playerStatemachine.controller);
            }
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(deflateSoundEvent, playerStatemachine.controller.AnimationEventHandler.eventSound.gameObject, "Inflate Pig deflate");

            if(toEnableDisable)
            {
                toEnableDisable.SetActive(false);
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        float horizontal = PauseManager.IsTimePaused ? 0: playerStatemachine.controller.inputHandler.data.horizontal;
        // Vertical input is fixed at 1, so the pig keeps rising toward YSpeed.
        float vertical = 1;

        if (needDeflate)
        {
            UpdateDeflate();
        }

        NormalMovement(horizontal, vertical);
        base.FixedUpdateState();
    }

    private void NormalMovement(float horizontal, float vertical)
    {
        // Force and both speed caps are multiplied by mass. With mass 2, horizontal 1, RunSpeed 5
        // and YSpeed 10, the force is (10, 20).
        var ratio = playerStatemachine.controller.RigidB2D.mass;

        MovementUtility.AddForceXY(new Vector2(horizontal * playerStatemachine.controller.RunSpeed, vertical * YSpeed) * ratio, playerStatemachine.controller, playerStatemachine.controller.MaxRunSpeedX * ratio, playerStatemachine.controller.maxSpeedY * ratio);
        // Eases more slowly than the roll states: t = fixedDeltaTime * 5, which is 0.1 per 0.02 s
        // step.
        playerStatemachine.controller.DesiredSpeedX = Mathf.Lerp(playerStatemachine.controller.DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 5f);
    }

    private void UpdateDeflate()
    {
        var finished = false;
        // Zero elapsed time marks a new step, so the current scale becomes its starting point.
        if (deflateEllapsedTime == 0)
        {
            intermediateScale = playerStatemachine.controller.ScaleRatio.value;
        }
        // Inside a fixed step, Time.deltaTime returns the fixed step length.
        deflateEllapsedTime += Time.deltaTime;
        
        // Clamps to the duration so the curve is read at exactly 1 on the last step.
        if(deflateEllapsedTime >= intermediateDeflateDuration)
        {
            deflateEllapsedTime = intermediateDeflateDuration;
            finished = true;
        }

        var curveTime = deflateEllapsedTime / intermediateDeflateDuration;

        var curveValue = deflateScaleCurve.Evaluate(curveTime);

        var curveContribution = intermediateDeflateScale * curveValue;

        // If the curve ends at 1 and intermediateDeflateScale is 0.1, a start of 1 ends at 0.9,
        // and the next deflate goes from 0.9 to 0.8, until minDeflateScale 0.5 stops further
        // shrinking.
        var curveScale = intermediateScale - curveContribution;

        if(curveScale < minDeflateScale)
        {
            curveScale = minDeflateScale;
        }

        playerStatemachine.controller.ScaleRatio.value = curveScale;

        if(finished)
        {
            needDeflate = false;
            // Resetting the clock lets the next deflate capture the newly reduced scale.
            deflateEllapsedTime = 0;
        }
    }

    public override void Exit()
    {
        if (toEnableDisable)
        {
            toEnableDisable.SetActive(false);
        }

        playerStatemachine.controller.RigidB2D.drag = oldLinearDrag;
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {

        var message = (PlayerStateMachineMessage)enumValue;

        switch (message)
        {
            case PlayerStateMachineMessage.Deflate:
                needDeflate = true;
                // Pushes downward, scaled by mass. Unlike move-faster, it neither plays a sound
                // nor hides toEnableDisable.
                playerStatemachine.controller.AddForceToRigidBodyImpulse(Vector2.down * deflateVerticalPushForce * playerStatemachine.controller.RigidB2D.mass);
                break;
        }
    }

    public override void FixedUpdatePlayerIAState()
    {
        playerStatemachine.controller.playerAI.NormalAIBehavior();
        base.FixedUpdatePlayerIAState();
    }
}
