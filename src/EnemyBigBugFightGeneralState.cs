/*
 * Frames the whole fight. Entering starts the fight on the parent EnemyFight component and
 * generates its random X value, and leaving stops it. Each physics step it finds the closest
 * player and moves to TargetLost if that player is behind a wall, out of range or hidden, unless
 * an attack is playing. A received hit fires an animator trigger.
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;
using VelveTec;

public class EnemyBigBugFightGeneralState : State
{
	AI2DController controller;
	EnemyFight fight;
	
	public override void Init()
	{
		controller = this.StateMachine.controllerAI;
		
		// U-turns are turned off once at Init and not turned back on by this state.
		controller.CanPerformUturn = false;
		
		base.Init();
	}
	
	public override void Enter()
	{
		fight = controller.gameObject.GetComponentInParent<EnemyFight>();
		fight.StartFight();
		
		fight.GenerateRandomXValue();
		
		base.Enter();
	}
	
	void OnSecondaryGround(bool secondary) { }
	
	public override void UpdateState()
	{
		base.UpdateState();
	}
	
	public override void FixedUpdateState()
	{
		CheckTargetLost();
		
		base.FixedUpdateState();
	}
	
	void CheckTargetLost()
	{
		// A new list is allocated on every fixed step and filled by the controller.
		List<Custom2DController> controllers = new List<Custom2DController>();
		controller.GetplayersList(ref controllers);
		var target = TordeLinGeometry.GetClosestController(controllers, (Vector2)controller.GetPosition());
		// When no player is found, nothing is checked, so the target can never be lost in that
		// case.
		if (target)
		{
			// Any one condition counts as lost. The range test compares squared distances. The
			// raycast test runs only when rayCastForDetection is set, with the ground layer as the
			// only obstacle mask.
			if (
			    controller.IsTargetSameSideOfWall(target.GetRootBonePosition())
				||
			    Vector2.SqrMagnitude(target.GetRootBonePosition() - controller.transform.position) > controller.maxDistanceVisibility * controller.maxDistanceVisibility
				||
			    (controller.rayCastForDetection && !VisibilityUtility.IsTargetVisible(target.GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter, controller.raycastsOrigin.position, controller.maxDistanceVisibility, 1 << controller.groundLayer))
			)
			{
				// An active Attack or SpecialAttack is never interrupted; the check simply repeats
				// on the next step.
				if (!StateMachine.IsStateActive(StateNames.Attack) && !StateMachine.IsStateActive(StateNames.SpecialAttack))
				{
					this.StateMachine.TransitionTo(StateNames.TargetLost);
				}
			}
		}
	}
	
	public override void Exit()
	{
		fight.StopFight();
		
		base.Exit();
	}
	
	public override void ReceiveMessage(System.Enum enumValue, object value)
	{
		switch ((EnemyStateMachineMessage)enumValue)
		{
		case EnemyStateMachineMessage.HitReceived:
			controller.Animator.SetTrigger("EggsHit");
			break;
		}
	}
}
