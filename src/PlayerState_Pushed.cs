using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

/// <summary>
/// Moves the character toward fastRunTransitionParam.target on X with inputs disabled, then hands
/// back to "NormalMovement" once the target is reached or passed.
/// </summary>
public class PlayerState_Pushed : Magic.StateMachine.State
{
    private FastRunTransitionParam fastRunTransitionParam;
    private PlayerStateMachine_Generic playerStatemachine;

    // Keep initial X position to compare with current X position
    private float initialX;

    // Direction toward the target when entering the state
    private float initialDir = 1;

    // Maximum duration that we force the player by this speed, in seconds
    private const float MAX_DURATION = 2.0f;

    // Personnal counter used to time out fast run on super punch after X seconds
    private float startedSince = 0;

    // Value of controller enable input
    // Check if player already disable  input form another source and disable them when using magic enter
    private bool needToEnableInput = false;

    //************************************************************
    // Init the state
    //************************************************************
    public override void Init()
    {
        this.playerStatemachine = (PlayerStateMachine_Generic)this.StateMachine;
        base.Init();
    }

    //************************************************************
    // On enter
    //************************************************************
    public override void Enter()
    {
        // Remember whether inputs were on before this state so Exit only re-enables them if this
        // state was the one that turned them off.
        needToEnableInput = this.playerStatemachine.controller.EnableInputs;

        // Disable player controls
        this.playerStatemachine.controller.EnableInputs = false;

        // Speed fast run speed
        this.playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = true;
        // Ensure jump is false 
        this.playerStatemachine.controller.IsJumping = false;

        initialX = playerStatemachine.controller.transform.position.x;

        // Mask of both the controller's ground layer and the "OnlyPlayerGround" layer, e.g. layers
        // 8 and 9 give 0x300.
        int layer = (1 << this.playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));

        // Sign gives -1 or 1 toward the target; at exactly zero distance Mathf.Sign returns 1, so
        // the push goes right.
        float horizontal = Mathf.Sign(fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x);

        horizontal *= this.fastRunTransitionParam.speedRatio;
        this.playerStatemachine.controller.NormalMovement(horizontal, layer);

        startedSince = 0;
        // Direction is fixed at entry so the mesh keeps facing the same way even if the character
        // overshoots.
        initialDir = Mathf.Sign(fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x);

        base.Enter();
    }

    //************************************************************
    // Update current state
    //************************************************************
    public override void UpdateState()
    {
        // Exit when within 0.1 units of the target, or when the distance travelled from the start
        // exceeds the start-to-target distance, which catches an overshoot in a single frame.
        if (Mathf.Abs(fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x) < 0.1f
            || Mathf.Abs(initialX - fastRunTransitionParam.target.x) < Mathf.Abs(initialX - this.playerStatemachine.controller.transform.position.x)
        )
        {
            this.StateMachine.TransitionTo("NormalMovement");
        }
        else
        {
            base.UpdateState();
        }

    }

    //************************************************************
    // Update the FixedUpdate used for physics engine
    //************************************************************
    public override void FixedUpdateState()
    {
        int layer = (1 << this.playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));

        float horizontal = Mathf.Sign(fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x);
        horizontal *= this.fastRunTransitionParam.speedRatio;

        // Face initialDir rather than the per-frame sign so an overshoot does not flip the mesh
        // before UpdateState exits.
        this.playerStatemachine.controller.MeshDirectionChoose(initialDir, false, false);
        this.playerStatemachine.controller.NormalMovement(horizontal, layer);
        // Gives up after MAX_DURATION when the target is never reached, e.g. against a wall.
        if (startedSince > MAX_DURATION)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
        else
        {
            startedSince += Time.fixedDeltaTime;
        }
        // Call base
        base.FixedUpdateState();
    }

    //************************************************************
    // On exit
    //************************************************************
    public override void Exit()
    {
        // A directionAtEnd of zero means keep the current facing; otherwise only its sign is used.
        if (fastRunTransitionParam.directionAtEnd != 0
            && this.playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(fastRunTransitionParam.directionAtEnd)
        )
        {
            this.playerStatemachine.controller.MeshDirectionChoose(Mathf.Sign(fastRunTransitionParam.directionAtEnd));
        }

        this.playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = false;
        if (needToEnableInput)
        {
            this.playerStatemachine.controller.EnableInputs = true;
        }

        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        // The payload is dropped; only the enum reaches the base handler.
        base.ReceiveMessage(enumValue, null);
    }
    #region implicitOverride

    public override void GetTransitionParam(object param)
    {
     
        // Call base function
        base.GetTransitionParam(param);

        // Save track param
        if (param is FastRunTransitionParam)
        {
            this.fastRunTransitionParam = (FastRunTransitionParam)param;
        }
    }

    public override bool TransitionOverride(string tag)
    {
        // The tag is ignored and an empty string is passed to the base instead.
        return base.TransitionOverride(string.Empty);
    }
    #endregion
}
