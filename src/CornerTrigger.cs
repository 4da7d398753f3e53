/*
 * Lets a player hang on a corner: players whose corner-check collider enters the trigger become
 * candidates, and a coroutine tests them each physics step until they grab or leave. AddPlayer
 * filters candidates and starts the coroutine. CornerUpdate decides whether each one may grab,
 * calls the player's AttachToCorner with a CornerTriggerParam, and can push a linked Rigidbody2D
 * with the player's velocity. OnTriggerExit2D drops candidates and stops the coroutine once none
 * remain; Start creates the candidate list both rely on.
 */
#pragma warning disable 0108

using DarkTonic.MasterAudio;
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CornerTrigger : MonoBehaviour
{
	/// <summary>
	/// Bundles one corner's grab settings for AttachToCorner; as CornerUpdate passes them,
	/// transform is the attach point and cornerCompTransform is the trigger itself.
	/// </summary>
	public class CornerTriggerParam
	{
		public Transform transform;
        public Transform cornerCompTransform;
        public bool isCliffHanger;
		public float overrideNoStickOnWallAfterClimb;
		public bool flipPlayerToCornerDirection;
		public bool canFlipDuringGrabState;
		public Rigidbody2D applyPlayerForceToRigidbody;
		public float forceDuringGrabCornerStateRatio;
		public float maxRotationRigidbody;
		public PlayerApplyForceToCornerTriggerType applyForceType;

		public CornerTriggerParam(Transform transform, bool isCliffHanger, float overrideNoStickOnWallAfterClimb, bool flipPlayerToCornerDirection, bool canFlipDuringGrabState, Rigidbody2D applyPlayerForceToRigidbody, float forceDuringGrabCornerStateRatio,
			Transform cornerCompTransform, float maxRotationRigidbody = 90f, PlayerApplyForceToCornerTriggerType applyForceType = PlayerApplyForceToCornerTriggerType.Horizontal)
		{
			this.transform = transform;
			this.isCliffHanger = isCliffHanger;
			this.overrideNoStickOnWallAfterClimb = overrideNoStickOnWallAfterClimb;
			this.flipPlayerToCornerDirection = flipPlayerToCornerDirection;
			this.canFlipDuringGrabState = canFlipDuringGrabState;
			this.applyPlayerForceToRigidbody = applyPlayerForceToRigidbody;
			this.forceDuringGrabCornerStateRatio = forceDuringGrabCornerStateRatio;
			this.maxRotationRigidbody = maxRotationRigidbody;
			this.applyForceType = applyForceType;
			this.cornerCompTransform = cornerCompTransform;
		}
	}

    [Header("Classic")]
	[Tooltip("The player will be attached to this target")]
	public Transform cornerTarget;
	[Header("Player behavior")]
	[Tooltip("If set to false, the player cannot perform a GrabCornerClimb")]
	public bool isCliffHanger;
	[Tooltip("if set to true, the player will be able to grab it when velocity Y > 0")]
	[ShowOnCondition("isCliffHanger", false)]
	public bool canGrabIfNotDescending = true;
	[Tooltip("If set to true, the player can grab the corner trigger no matter its direction when entering trigger")]
	public bool canGrabFromAnySide;
	[Tooltip("new time after cornerclimb when player cannot stick on wall or grab another wall")]
	public float overrideNoStickOnWallAfterClimb = -1f;
	[Tooltip("If set to true, player will be able to flip using stick")][ShowOnCondition("canGrabFromAnySide", false)]
	public bool canFlipDuringGrabState;
	[Tooltip("If set to false, the player will remains in its current direction")][ShowOnCondition("canGrabFromAnySide", false)]
	public bool flipPlayerToCornerDirection = true;
	[Header("Force on Object")]
	[Tooltip("The velocity of player will be applied to this rigidbody when entering into trigger")]
	public Rigidbody2D applyPlayerForceToRigidbody;
	[Tooltip("If set to true, the player will be able to move using its stick when grabbing this corner")]
	public bool canMoveDuringGrabCornerStateToApplyForces;
	[Tooltip("Does the movement (with stick) apply only horizontal, vertical or both")]
	public PlayerApplyForceToCornerTriggerType applyForceType;
	[Header("Corner behavior")]
	[Tooltip("If set to true, directionSign will be reversed if scale is negative")]
	public bool reverseSignOnStartIfNegativScale = true;
	[Tooltip("Which direction the player need to be able to grab the corner. The player will be flipped to this sign when hanged")]
	public float directionSign = 1f;
    [Tooltip("the force applied depend on player velocity multiplied to this ratio")]
	public float forceToApplyRatio = 10f;
	[Tooltip("If canMoveDuringGrabCornerStateToApplyForces set to true, the force will be multiplied by this value")]
	public float forceDuringGrabCornerStateRatio = 100f;
	[Tooltip("the closer to this max angle the rigidbody is, the less force will be applied by player")]
	public float maxRigidbodyAnglePlayerCanApplyForces = 90f;
	[Tooltip("max velocity")]
	public float maxRigidbodyVelocity = 100f;
	/// <summary>
	/// A candidate: the player and the collider that entered.
	/// </summary>
	public class PlayerCornerData
	{
		public PlayerControllerCustom player;
		public Collider2D col;
	}
	[Header("Sounds")]
	public string soundEventOnPlayerGrab = "EVT_PlayerGrabCorner";
	public GameObject soundEventTarget;

	public enum PlayerApplyForceToCornerTriggerType
	{
		Horizontal,
		Vertical,
		Both,
		OnlyDown,
	}

    /// <summary>
    /// One cached wait object is yielded on every loop instead of a new one.
    /// </summary>
    private WaitForFixedUpdate wait = new WaitForFixedUpdate();
    /// <summary>
    /// Handle of the running CornerUpdate, or null; AddPlayer starts at most one at a time.
    /// </summary>
    private Coroutine update;
	/// <summary>
	/// Scratch list reused each step so candidates are removed after the loop, not while it walks
	/// the list.
	/// </summary>
	private List<PlayerCornerData> controllerToRemoveList = new List<PlayerCornerData>();
	public List<PlayerCornerData> controllerDataList { get; set; }
    
    void Start()
    {
        if (!cornerTarget)
            cornerTarget = transform;
		controllerDataList = new List<PlayerCornerData>();
		// Example: localScale.x -1 with directionSign 1 gives -1; a sign that is already negative
		// is left as is.
		if (reverseSignOnStartIfNegativScale)
		{
			if (transform.localScale.x < 0 && Mathf.Sign(directionSign) > 0)
			{
				directionSign *= -1;
			}
		}
		gameObject.layer = LayerMask.NameToLayer("OnlyPlayerGround");
    }

    IEnumerator CornerUpdate()
    {
		while (true)
		{
			if (controllerDataList == null)
			{
				controllerDataList = new List<PlayerCornerData>();
			}
			if (controllerDataList.Count > 0)
			{
				controllerToRemoveList.Clear();
				for (int i = 0; i < controllerDataList.Count; i++)
				{
					PlayerCornerData data = controllerDataList[i];
					Vector2 cornerPlayerSpaceDif = (cornerTarget.position - data.player.transform.position);
					// Example: corner at x 5 and player at x 3 give a difference of +2, so the
					// sprite must face +1 and directionSign must be positive, unless any side is
					// allowed.
					bool directionisOk = canGrabFromAnySide || (data.player.GetSpriteDirection() == Mathf.Sign(cornerPlayerSpaceDif.x) && Mathf.Sign(cornerPlayerSpaceDif.x) == Mathf.Sign(directionSign));
					bool stateIsOk = !data.player.stateMachine.IsStateActive("Attack") && !data.player.stateMachine.IsStateActive("FlyMode");
					// Falling always qualifies; otherwise only a cliff hanger with
					// canGrabIfNotDescending may grab.
					bool velocityIsAtLeastNull = data.player.RigidB2D.velocity.y < 0 || (isCliffHanger && canGrabIfNotDescending);
					if (velocityIsAtLeastNull)
					{
						// A player sticking on a wall may grab even when facing away, and is
						// flipped first.
						if (directionisOk || data.player.stateMachine.IsStateActive("StickOnWall"))
						{
							if (stateIsOk && !data.player.Ejected)
							{
								if (!directionisOk)
								{
									data.player.FlipCharacter(false);
								}
								// Force is taken before attaching: velocity (4, -2) with ratio 10
								// gives (40, -20), scaled again while dashing.
								Vector2 force = data.player.RigidB2D.velocity * forceToApplyRatio;
								if (data.player.stateMachine.IsStateActive("Dash"))
								{
									force *= GlobalGameParam.singleton.cornerTriggerForceRatioPlayerDash;
								}
								// The rigidbody is handed over only when stick movement may push
								// it during the grab; the initial push below uses it in any case,
								// but only if the grab succeeded.
								bool onCorner =
									data.player.AttachToCorner(new CornerTrigger.CornerTriggerParam(cornerTarget, isCliffHanger, overrideNoStickOnWallAfterClimb, flipPlayerToCornerDirection, canFlipDuringGrabState, canMoveDuringGrabCornerStateToApplyForces ? applyPlayerForceToRigidbody : null,
													forceDuringGrabCornerStateRatio, transform, maxRigidbodyAnglePlayerCanApplyForces, applyForceType));
								if (onCorner && applyPlayerForceToRigidbody)
								{
									applyPlayerForceToRigidbody.AddForce(force);
								}
							}
						}
						// Any candidate that passed the velocity test is dropped whether or not it
						// grabbed; the others are retried next step.
						controllerToRemoveList.Add(data);
					}
				}
				for (int i = 0; i < controllerToRemoveList.Count; i++)
				{
					controllerDataList.Remove(controllerToRemoveList[i]);
				}
			}
			if (applyPlayerForceToRigidbody)
			{
				// Squared values avoid a square root: a speed of 150 with a maximum of 100 is
				// scaled to 100 in the same direction. This runs every step while the coroutine
				// lives.
				if (applyPlayerForceToRigidbody.velocity.sqrMagnitude > maxRigidbodyVelocity * maxRigidbodyVelocity)
				{
					applyPlayerForceToRigidbody.velocity = applyPlayerForceToRigidbody.velocity.normalized * maxRigidbodyVelocity;
				}
			}
			yield return wait;
		};
    }
    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.transform.CompareTag("CornerTriggerCheck"))
        {
             AddPlayer(coll);
        }
    }

	public void AddPlayer(Collider2D coll)
	{
		PlayerControllerCustom controller = coll.gameObject.GetComponentInParent<PlayerControllerCustom>();

		// A candidate is refused while already grabbing, in GodMode, inside its no-stick time,
		// when the collider is one of its own physics colliders, or when vertical input is held
		// almost fully down.
		if(controller && !controller.stateMachine.IsStateActive("GrabCorner") && !controller.stateMachine.IsStateActive("GodMode") && controller.NoStickOnWall <= 0 && !controller.PhysicColComp.ContainsCustom(coll) && controller.inputHandler.data.vertical > -0.99f)
		{
            controllerDataList.Add(new PlayerCornerData() { player = controller, col = coll });
            if (update == null)
                update = StartCoroutine(CornerUpdate());

            // The sound fires when a candidate is added, on soundEventTarget or this object.
            if(soundEventOnPlayerGrab != string.Empty)
                MasterAudio.FireCustomEvent(soundEventOnPlayerGrab, ((soundEventTarget != null) ? soundEventTarget : gameObject), "Corner trigger sound");
        }
	}
    void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.transform.CompareTag("CornerTriggerCheck"))
            {
                PlayerControllerCustom controller = coll.gameObject.GetComponentInParent<PlayerControllerCustom>();
                if (controller)
                {
                controllerDataList.RemoveAll(data => data.player == controller);
                }
                // A grab that already emptied the list leaves the coroutine running until a tagged
                // collider exits.
                if (controllerDataList.Count <= 0 && update != null)
                {
                    StopCoroutine(update);
                    update = null;
                }
        }
    }
}
