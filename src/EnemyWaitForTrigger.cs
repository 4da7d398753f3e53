/*
 * Holds an enemy dormant until it is triggered: it stays invisible with no damage receiver,
 * looping WaitToAlive. A static list records the controllers in this state, and its getter drops
 * destroyed, inactive or no-longer-waiting entries on every read. Each fixed step re-registers the
 * controller, and Exit takes it off the list, restores collision, visibility and damage, and sends
 * EnemySpawned.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class EnemyWaitForTrigger : Magic.StateMachine.State
{
	public static List<AI2DController> AllWaitingControllers
	{
		get
		{
			for (int i = 0; i < EnemyWaitForTrigger.allWaitingControllers.Count; i++)
			{
				// Unity's == treats destroyed objects as null, so destroyed controllers are
				// dropped here as well.
				if (EnemyWaitForTrigger.allWaitingControllers[i] == null || !EnemyWaitForTrigger.allWaitingControllers[i].gameObject.activeInHierarchy || !EnemyWaitForTrigger.allWaitingControllers[i].stateMachine.IsStateActive("WaitForTrigger"))
				{
					EnemyWaitForTrigger.allWaitingControllers.RemoveAt(i);
					// Steps back so the element that moved into slot i is checked too.
					i--;
				}
			}
			return EnemyWaitForTrigger.allWaitingControllers;
		}
		set
		{
			EnemyWaitForTrigger.allWaitingControllers = value;
		}
	}

	public override void Init()
	{
		base.Init();
		this.controller = this.StateMachine.controllerAI;
	}

	public override void Enter()
	{
		base.Enter();
		// Takes the enemy out of PlayerNetSpawner's lists of controllers that can be controlled
		// while it waits.
		PlayerNetSpawner.EmptyControlledControllers.Remove(this.controller);
		PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Remove(this.controller);
		this.startedAlive = false;
		this.controller.RigidB2D.velocity = Vector2.zero;
		this.controller.Invisible = true;
		this.controller.Fight.AttackColliderOff();
		this.controller.AnimatorPlay("WaitToAlive");
		this.controller.DesactivateDamageReceiver(true);
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
		// If the animator leaves WaitToAlive without reaching Alive, WaitToAlive is replayed; once
		// Alive has been seen, this check stops.
		if (!this.startedAlive && !this.controller.IsAnimatorStateWithNameActive("WaitToAlive"))
		{
			if (this.controller.IsAnimatorStateWithNameActive("Alive"))
			{
				this.startedAlive = true;
			}
			else
			{
				this.controller.AnimatorPlay("WaitToAlive");
			}
		}
		if (this.noGravity)
		{
			// NoGravityNextFrame is set in all three update passes so gravity stays off whichever
			// pass runs.
			this.controller.NoGravityNextFrame = true;
		}
		// Character collision is turned off again on every step while waiting.
		if (this.removeCharacterCollisionDuringWaitForTrigger && (!this.controller.UseSecondaryGround || this.controller.GetIsControlled() || this.controller.separatedPhysicAndCharacterCol))
		{
			this.controller.EnableCharacterCollider(false);
		}
		if (this.controller.GetIsGrounded())
		{
			int groundMask = 1 << this.controller.groundLayer;
			this.controller.OnlyComputeGround(groundMask);
		}
		// In that one scene, the damage receiver is disabled again on every fixed step.
		if (CustomSceneManager.LastLoadedSceneName == "SC_01_MKH_Merged")
		{
			this.controller.DesactivateDamageReceiver(true);
		}
		// Reading AllWaitingControllers prunes stale entries before this controller is added.
		MagicGameObject.AddUniqueList<List<AI2DController>, AI2DController>(EnemyWaitForTrigger.AllWaitingControllers, this.controller);
	}

	public override void UpdateState()
	{
		if (this.noGravity)
		{
			this.controller.NoGravityNextFrame = true;
		}
		base.UpdateState();
	}

	public override void LateUpdateState()
	{
		if (this.noGravity)
		{
			this.controller.NoGravityNextFrame = true;
		}
		base.LateUpdateState();
	}

	public override void Exit()
	{
		base.Exit();
		// Goes through the pruning getter, then removes this controller.
		EnemyWaitForTrigger.AllWaitingControllers.Remove(this.controller);
		if (this.removeCharacterCollisionDuringWaitForTrigger && this.controller.characterCollider && !this.controller.UseSecondaryGround)
		{
			this.controller.EnableCharacterCollider(true);
		}
		if (this.controller.colliders)
		{
			this.controller.colliders.SetActive(true);
		}
		this.controller.Invisible = false;
		this.controller.ActivateDamageReceiver();
		// Syncs the animator's IsGrounded with the real ground state so the first post-wait
		// animation matches it.
		this.controller.Animator.SetBool("IsGrounded", this.controller.GetIsGrounded());
		EventManager.SendMessage(this.controller.gameObject, CustomMessage.EnemySpawned);
	}

	public bool noGravity;

	public bool removeCharacterCollisionDuringWaitForTrigger = true;

	private AI2DController controller;

	private bool startedAlive;

	private static List<AI2DController> allWaitingControllers = new List<AI2DController>();
}
