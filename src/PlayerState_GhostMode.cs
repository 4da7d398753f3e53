/*
 * Drives a defeated player as a ghost. Entering zeroes health, marks the controller dead, disables
 * inputs, swaps the body graphics for a tinted ghost sprite and lowers drag. Each physics step
 * pulls the ghost toward a hover point beside the nearest living player, and the jump input adds
 * an impulse toward that player. GetClosestPlayer feeds both updates and searches the whole scene
 * on every call. GhostHit messages spend life points, and at zero the machine returns to
 * NormalMovement.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace

[System.Serializable]
public class PlayerState_GhostMode : State
{
    /// <summary>
    /// Distance of the hover point from the target player on each axis, scaled per axis by
    /// randomDisplacement.
    /// </summary>
    public Vector2 offsetColliderPlayer = new Vector2(5f, 5f);
    public float speed = 3f;
    /// <summary>
    /// Number of GhostHit messages the ghost absorbs before it leaves this state; Enter copies it
    /// into currentLifePoint.
    /// </summary>
    public int maxLifePoint = 3;
    public GameObject ghostObject; 
    private PlayerStateMachine_Generic playerStatemachine;
    /// <summary>
    /// Rigidbody drag saved on Enter and put back on Exit.
    /// </summary>
    private float previousDrag;
    private int currentLifePoint;
    /// <summary>
    /// Side of the target the hover point sits on, +1 or -1; it flips each time the ghost reaches
    /// the point.
    /// </summary>
    private int lastXSign = 1;
    /// <summary>
    /// Per-axis multipliers on offsetColliderPlayer; Enter resets them to (1,1) and they are
    /// re-rolled on each arrival.
    /// </summary>
    private Vector2 randomDisplacement;
    private SpriteRenderer sRenderer;

    #region mono

    public PlayerState_GhostMode()
    {
    }

    public override void Init()
    {
        // The cast throws if the owning machine is not a PlayerStateMachine_Generic, so this state
        // only works on player machines.
        this.playerStatemachine = ((PlayerStateMachine_Generic) this.StateMachine);
        base.Init();
    }

    #endregion

    #region State

    public override void Enter()
    {
        this.currentLifePoint = this.maxLifePoint;
        this.playerStatemachine.controller.HealthManager.CurrentLife = 0;
        PlayerUI.GetPlayerUI().UpdateLifeBar(0f, this.playerStatemachine.controller.GetIdPlayerUI_ID(), this.playerStatemachine.controller);
        // Marking the controller dead also drops it from GetClosestPlayer's candidates, so the
        // ghost does not target itself.
        this.playerStatemachine.controller.IsDead = true;
        this.playerStatemachine.controller.EnableInputs = false;
        this.playerStatemachine.controller.Animator.SetBool("Ghost", true);
        this.playerStatemachine.controller.DesactivateDamageReceiver(true);
        this.playerStatemachine.controller.DisableAllPhysCol(false);
        this.previousDrag = this.playerStatemachine.controller.RigidB2D.drag;
        this.playerStatemachine.controller.RigidB2D.drag = 1;
        this.playerStatemachine.controller.ghostGameObject.SetActive(true);
        this.randomDisplacement = Vector2.one;

        this.playerStatemachine.controller.graphics.SetActive(false);
        this.playerStatemachine.controller.ActivateCape(false);
        this.sRenderer = this.ghostObject.GetComponent<SpriteRenderer>();
        // The tint follows the input slot: 0 white, 1 blue, 2 red, 3 yellow. Any other id keeps
        // the sprite's current color.
        switch (this.playerStatemachine.controller.playerIdInputs)
        {
            case 0:
                this.sRenderer.color = Color.white;
                break;
            case 1:
                this.sRenderer.color = Color.blue;
                break;
            case 2:
                this.sRenderer.color = Color.red;
                break;
            case 3:
                this.sRenderer.color = Color.yellow;
                break;
            
        }
        base.Enter();
    }

    public override void UpdateState()
    {
        if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump))
        {
            Transform playerTransform = GetClosestPlayer();
            if (playerTransform)
            {
                // Aims 3 units above the nearest player. With speed 3 and a 0.02 fixed step the
                // impulse magnitude is 3 × 0.02 × 15 = 0.9.
                Vector2 dir = ((Vector2) playerTransform.position - this.playerStatemachine.controller.RigidB2D.position +
                               Vector2.up * 3).normalized;
                Vector2 force = dir * this.speed * Time.fixedDeltaTime * 15;
                Debug.DrawRay(this.playerStatemachine.controller.transform.position, force, Color.red, 0.25f);
                this.playerStatemachine.controller.RigidB2D.AddForce(force,ForceMode2D.Impulse);
            }

        }
        base.UpdateState();
    }

   
    public override void FixedUpdateState()
    {
        Transform playerTransform = GetClosestPlayer();
        if (playerTransform)
        {
            // With the defaults (5,5), sign +1 and displacement (1,1), the hover point is 5 right
            // and 5 up of the player. After a flip that rolls x 2 and y 1.5, it becomes 10 left
            // and 7.5 up.
            var direction = (Vector2)playerTransform.transform.position +
                            Vector2.up * offsetColliderPlayer.y * randomDisplacement.y +
                            Vector2.right* offsetColliderPlayer.x* lastXSign * randomDisplacement.x;
            var distance = Vector2.Distance(direction,
                this.playerStatemachine.controller.transform.position);
            // Coming within 0.5 units swaps sides and rolls new offsets, so the ghost keeps
            // drifting from one side of the player to the other.
            if (distance < 0.5f)
            {
                lastXSign*= -1;
                randomDisplacement.x = Random.Range(0.75f, 3f);
                randomDisplacement.y = Random.Range(0.75f, 2f);
            }

            // Within 30 units the pull has a fixed length of speed × dt × 30. Beyond that the
            // direction is not normalized, so the pull grows with distance: 40 units away gives 40
            // × 3 × 0.02 × 10 = 24.
            if (distance < 30)
            {
                this.playerStatemachine.controller.AddForceToRigidBody(
                    (direction - (Vector2) this.playerStatemachine.controller.transform.position).normalized * speed * Time.fixedDeltaTime * 30);
            }
            else
            {
                this.playerStatemachine.controller.AddForceToRigidBody(
                    (direction -(Vector2) this.playerStatemachine.controller.transform.position)*
                        speed * Time.fixedDeltaTime * 10);
            }
            
        }
        
        base.FixedUpdateState();
    }

    /// <summary>
    /// Collects each Custom2DController that is controlled or a player, alive and not invisible. It
    /// sorts them by distance from this controller and returns the nearest one's transform, or null
    /// when none qualify.
    /// </summary>
    private Transform GetClosestPlayer()
    {
        List<GameObject> listOfGO = Object.FindObjectsOfType<Custom2DController>()
            .Where(controller => (controller.isControlled || controller.isPlayer) && !controller.IsDead&&!controller.Invisible)
            .Select(controller => controller.gameObject).ToList();
        Transform playerTransform = null;
        if (listOfGO.Count > 0)
        {
            MagicGeometry.SortGameObjectsClosest(ref listOfGO, (Vector2)this.playerStatemachine.controller.transform.position);
            playerTransform = listOfGO[0].transform;
        }

        return playerTransform;
    }
    public override void Exit()
    {
        this.playerStatemachine.controller.RigidB2D.drag = previousDrag;
        this.playerStatemachine.controller.ActivateCape(true);
        // Zeroing velocity keeps the floating momentum from carrying into the next state.
        this.playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
        base.Exit();
    }


    /// <summary>
    /// Handles GhostHit only: each hit spends one life point and writes the remaining count back
    /// through value. At zero or below the machine returns to NormalMovement. Other messages are
    /// ignored and base is not called.
    /// </summary>
    public override void ReceiveMessage(System.Enum enumValue, ref object value)
    {
        var message = (PlayerStateMachineMessage)enumValue;
        switch (message)
        {
            case PlayerStateMachineMessage.GhostHit:
                this.currentLifePoint--;
                value = currentLifePoint;
                if (this.currentLifePoint <= 0)
                {
                    this.StateMachine.TransitionTo("NormalMovement");
                }
                break;
        }
    }

    #endregion
}
