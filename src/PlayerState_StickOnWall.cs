/*
 * Keeps the player clinging to a wall until they wall-jump, let go, land or lose wall contact.
 * Enter records which side the wall is on, sets the wall-grab animation, locks sprite flipping and
 * resets the per-visit flags. Each frame UpdateState calls FlipIfNeeded, which sets flipDone; only
 * then does FixedUpdateState start checking stick direction, grounding and wall contact to decide
 * when to return to NormalMovement. Jump input produces a wall jump and leaves at once, while
 * attack input attacks without leaving. Exit sets cooldowns on gliding, re-sticking and U-turns so
 * the wall does not grab the player again straight away.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using DarkTonic.MasterAudio;
using Rewired;

[Serializable]
public class PlayerState_StickOnWall : State {
	/// <summary>
	/// Sign of the wall's side, compared against the stick: the sprite direction, negated when the
	/// wall is behind, and negated again under reverse gravity.
	/// </summary>
	private float wallDirection;
	private PlayerStateMachine_Generic playerStatemachine;
	/// <summary>
	/// Seconds the stick must be held away from the wall, without a break, before the player drops
	/// off; timeStickOffWall builds up towards it.
	/// </summary>
	public float minTimeToGetOff = 0.5f;
	private float timeStickOffWall;
	private bool flipDone;
	/// <summary>
	/// Cooldown that Exit applies to gliding and to re-sticking; the U-turn lockout gets twice this
	/// value.
	/// </summary>
	public float noGlideAndStickOnWallOnExit = 0.25f;
	/// <summary>
	/// Used both as the re-stick and flip lockout after a wall jump and as the grace period before
	/// FixedUpdateState starts testing whether the stick still pushes into the wall.
	/// </summary>
	private const float MAX_TIME_TO_FLIP = 0.25f;
	private float timeSince;
	private bool iAChangeDone;
	/// <summary>
	/// Latches true once a wall is seen behind, which allows leaving on loss of both walls before
	/// the 0.1 s mark.
	/// </summary>
	private bool hasBeenWallBack;
	/// <summary>
	/// Makes FixedUpdateState skip the exit tests on its first pass after the flip.
	/// </summary>
	private bool firstTime = true;

	public override void Init()
	{
		// Cached as the concrete machine type so controller members can be reached without a cast
		// each frame.
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		// Refreshing first means WallBack reflects the current contacts before it picks the wall
		// direction.
		playerStatemachine.controller.RefreshWalls();

		// Example: sprite direction 1 with the wall behind gives -1; the reverse-gravity rule
		// turns that back into 1.
		bool reverseGravity = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
		//get current sprite direction (wall direction)
		wallDirection = (playerStatemachine.controller.WallBack ? -playerStatemachine.controller.GetSpriteDirection() : playerStatemachine.controller.GetSpriteDirection()) * (reverseGravity ? -1f : 1f);

		playerStatemachine.controller.Animator.SetBool("WallGrab", true);
		playerStatemachine.controller.Animator.SetBool(AnimToHashCode.wallBack, true);
		playerStatemachine.controller.IsJumping = false;
		playerStatemachine.controller.AnimatorPlay("Wall_GrabIdle");
		// The state object is reused on every entry, so every per-visit flag and timer is reset
		// here.
		firstTime = true;
		timeStickOffWall = 0.0f;
		flipDone = false;
		timeSince = 0.0f;
		iAChangeDone = false;
		hasBeenWallBack = false;
		// Clears any queued U-turn and forbids flipping while stuck; Exit turns flipping back on.
		playerStatemachine.controller.Animator.ResetTrigger("Uturn");
		playerStatemachine.controller.SetCanFlipCharacter(false);
		playerStatemachine.controller.ResetGravityInertia();

		MasterAudio.FireCustomEvent("PC_Slide_Wall_Enter", StateMachine.controller.RelatedGameObject, "Event from stickOnWall state");

		base.Enter();
	}

	/// <summary>
	/// When NextNeedRefreshWall is 2 or more, it only counts down; e.g. 3 skips two calls (3→2,
	/// 2→1) before the third call refreshes. Otherwise it flips a character that has the wall only
	/// in front, then refreshes again so WallFront and WallBack match the new facing. flipDone is
	/// set on either path, so the first call always unlocks FixedUpdateState.
	/// </summary>
	public void FlipIfNeeded()
	{
		if (2 <= playerStatemachine.controller.NextNeedRefreshWall)
		{
			--playerStatemachine.controller.NextNeedRefreshWall;
		}
		else
		{
			playerStatemachine.controller.RefreshWalls();

			if (playerStatemachine.controller.WallFront && !playerStatemachine.controller.WallBack)
				playerStatemachine.controller.FlipCharacter(true);

			playerStatemachine.controller.RefreshWalls();
		}
		flipDone = true;
	}

	public override void Exit()
	{
		playerStatemachine.controller.PerformUturn = 0.0f;
		playerStatemachine.controller.SetGlindingCD(noGlideAndStickOnWallOnExit);
		// Keeps the larger of the current re-stick lockout and the exit cooldown; e.g. 0.1 becomes
		// 0.25, while 0.4 stays 0.4.
		playerStatemachine.controller.NoStickOnWall = playerStatemachine.controller.NoStickOnWall < noGlideAndStickOnWallOnExit ? noGlideAndStickOnWallOnExit : playerStatemachine.controller.NoStickOnWall;
		// With the default cooldown this blocks U-turns for at least 0.5 s.
		playerStatemachine.controller.NoUturnTime = Mathf.Max(playerStatemachine.controller.NoUturnTime, noGlideAndStickOnWallOnExit * 2f);
		playerStatemachine.controller.ResetGravityInertia();

		MasterAudio.FireCustomEvent("PC_Slide_Wall_Exit", StateMachine.controller.RelatedGameObject, "Event from stickOnWall state");
		playerStatemachine.controller.Animator.SetBool("WallGrab", false);
		playerStatemachine.controller.SetCanFlipCharacter(true);
		base.Exit();
	}

	public override void UpdateState()
	{
		FlipIfNeeded();

		// Puts the grab idle back whenever the animator has drifted out of it.
		if (!playerStatemachine.controller.CurrentStateInfo.IsName("Wall_GrabIdle"))
		{
			playerStatemachine.controller.AnimatorPlay("Wall_GrabIdle");
		}

		if (playerStatemachine.controller.WallBack)
		{
			hasBeenWallBack = true;
		}

		playerStatemachine.controller.UpdateJump(1f);

		timeSince += Time.deltaTime;

		// With inputs disabled the player cannot hold on, so the state is left at once.
		if (playerStatemachine.controller.EnableInputs)
		{
			
			if (!PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
			{
				bool reverseGravity = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
				// Walls are refreshed before the sprite direction is taken as the jump direction.
				playerStatemachine.controller.RefreshWalls();

				// Blocks re-sticking and flipping for 0.25 s so the jump carries the player clear
				// of the wall.
				playerStatemachine.controller.NoStickOnWall = MAX_TIME_TO_FLIP;
				playerStatemachine.controller.JumpWallDirection = playerStatemachine.controller.GetSpriteDirection();
				SaveManager.GetSavedData().savedGameValues.IncreaseWallJumpCount(playerStatemachine.controller);
				playerStatemachine.controller.NoUturnTime = 0.5f;
				playerStatemachine.controller.NoCanFlipTime = MAX_TIME_TO_FLIP;
				// The second argument is 0 while the underworld soul is gliding, and 2 otherwise.
				playerStatemachine.controller.PerformJump(2, playerStatemachine.controller.underworldSoul && playerStatemachine.controller.underworldSoul.gliding ? 0 : 2);
				playerStatemachine.controller.wallJumpDoneSinceLastGrounded = true;
				// For an AI-driven player, the sign of its wall-jump zone direction is flipped.
				if(!iAChangeDone && playerStatemachine.controller.GetIsPlayerIA() && playerStatemachine.controller.playerAI)
				{
					playerStatemachine.controller.playerAI.currentWallJumpZoneDirection *= -1;
				}
				// Returning here skips base.UpdateState, as the attack branches below also do;
				// attacking keeps the player on the wall.
				StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
			else if (!PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none))
			{
				playerStatemachine.controller.FightP.PerformAttack(false, false, false);
				return;
			}
			else if (!PauseManager.IsTimePaused && playerStatemachine.controller.FightP.CanPerformHeavyAttack())
			{
				playerStatemachine.controller.FightP.PerformAttack(false, true, false);
				return;
			}
		}
		else
		{
			StateMachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		// Nothing runs until FlipIfNeeded has set flipDone in UpdateState, so decisions use the
		// post-flip facing.
		if (flipDone)
		{
			bool reverseGravity = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
			//if stick direction is the opposite of wall direction
			if (Mathf.Abs(playerStatemachine.controller.inputHandler.data.horizontal) >= 0.65f && Mathf.Sign(playerStatemachine.controller.inputHandler.data.horizontal) == -wallDirection)
			{
				timeStickOffWall += Time.fixedDeltaTime;
			}
			else
			{
				timeStickOffWall = 0f;
			}
			// Exits on landing, on holding away long enough, or on touching neither wall; the last
			// case needs 0.1 s in the state or an earlier wall-behind contact.
			if(!firstTime && (playerStatemachine.controller.GetIsGrounded()
				|| ((timeSinceInState > 0.1f || hasBeenWallBack) && ! playerStatemachine.controller.WallBack && ! playerStatemachine.controller.WallFront) 
				|| timeStickOffWall >= minTimeToGetOff))
			{
				StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
			// After the grace period the stick must keep pushing into the wall. The state is left
			// if the stick is under 0.5, or points away from the sprite with the wall in front, or
			// points along the sprite with the wall behind.
			if (timeSinceInState > MAX_TIME_TO_FLIP)
			{
				//if player is not stick to wall anymore (the direction is opposite to the sprite direction)
				float horizontalInput = playerStatemachine.controller.inputHandler.GetAxisInputValue(InputType.horizontal, DisabledType.none) * (reverseGravity ? -1f: 1f);
				if (Mathf.Abs(horizontalInput) < 0.5f  || 
					(playerStatemachine.controller.WallFront && Mathf.Sign(horizontalInput) != playerStatemachine.controller.GetSpriteDirection() ||
					playerStatemachine.controller.WallBack && Mathf.Sign(horizontalInput) == playerStatemachine.controller.GetSpriteDirection()))
				{
					StateMachine.TransitionTo("NormalMovement", null, false);
					return;
				}

			}
			// Cleared only when no exit happened, so the exit tests apply from the next pass
			// onward.
			firstTime = false;
		}
		base.FixedUpdateState();
	}

	/// <summary>
	/// The requested tag is always replaced with an empty one before it reaches the base check.
	/// </summary>
	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(String.Empty);
	}

	/// <summary>
	/// The AI presses jump whenever it is not already jumping and its target lies above it;
	/// UpdateState turns that press into a wall jump.
	/// </summary>
	public override void FixedUpdatePlayerIAState()
	{
		if(! playerStatemachine.controller.IsJumping)
		{
			if((playerStatemachine.controller.playerAI.lastTarget - (Vector2)playerStatemachine.controller.transform.position).y > 0)
				playerStatemachine.controller.inputHandler.SetInputValue(InputType.jump, true);
		}

		base.FixedUpdatePlayerIAState();
	}
}
