/*
 * Makes a controller jump, attack, die, dash or turn once on entering the state, then finishes.
 * Act picks the behaviour from actionType; players and non-players take different paths for jumps
 * and attacks, and a flip can also turn a second controller to face the other way.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller"), Tooltip("Make the target controller do something.")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class PerformAction : FsmStateAction
	{

		public enum ActionType
		{
			Jump = 0,
			Attack,
			Death,
			Dash,
			Flip,
		}

		public enum FlipType
		{
			FlipRight = 0,
			FlipLeft,
			FlipToObject,
		}

		[RequiredField]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault controllerGameObject;
		public ActionType actionType;

		public int jumpTypeIndex;
		public int animJumpIndex;
		/// <summary>
		/// Passed to AddJumpDuration after either kind of jump.
		/// </summary>
		public float holdButtonTimeRatio;
		public bool isEnemy;

		public FsmInt attackSetIndex;
		public FsmInt attackIndex;
		public bool isLoopAttack;
		public bool isHeavyAttack;

		public Vector2 dashSide;

		public FlipType flipType;
		public FsmOwnerDefault flipTo;
		public bool mutualFlip;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(controllerGameObject);
			if (go != null)
			{
				Custom2DController controller = go.GetComponent<Custom2DController>();
				Act(controller);
			}
			Finish();
		}

		private void Act(Custom2DController controller)
		{
			if (controller == null)
			{
				return;
			}

			AttackStateParam param = new AttackStateParam();
			switch (actionType)
			{
			case ActionType.Jump:
                    // A player with jump type 0 uses the default jump; any other combination
                    // passes both indices.
                    if (jumpTypeIndex == 0 && controller.isPlayer)
                    {

                        controller.PerformJump();
                        controller.AddJumpDuration(holdButtonTimeRatio);
                    }

                    else
                    {
                        controller.PerformJump(jumpTypeIndex, animJumpIndex);
                        controller.AddJumpDuration(holdButtonTimeRatio);
                    }
				break;
			case ActionType.Attack:
				if (controller.isPlayer)
				{
					// The player path passes attackIndex before attackSetIndex.
					controller.FightP.ForceAttack (attackIndex.Value, attackSetIndex.Value);
				}
				else
				{
					if (isLoopAttack)
					{

						controller.stateMachine.TransitionTo(Magic.StateMachine.StateNames.LoopAttack);
					}
					else
					{
						// Leaving a looping attack first cross-fades to Idle and passes through
						// AfterAttack before the new attack starts.
						if (controller.stateMachine.IsStateActive(Magic.StateMachine.StateNames.LoopAttack))
						{
							controller.AnimatorCrossFade("Idle", 0.05f);
							controller.stateMachine.TransitionTo(Magic.StateMachine.StateNames.AfterAttack);
						}
						// Indices are clamped into range, so set index 5 with 3 sets becomes 2,
						// and -1 becomes 0.
						param.attackSetIndex = Mathf.Clamp(attackSetIndex.Value, 0, controller.FightE.attackSets.Length - 1);
						param.attackIndex = Mathf.Clamp(attackIndex.Value, 0, controller.FightE.attackSets[param.attackSetIndex].attacks.Length - 1);
						param.randomChoose = true;
						controller.stateMachine.TransitionTo(Magic.StateMachine.StateNames.Attack, param);


					}
				}
				break;
			case ActionType.Death:
				{
					controller.Death(controller.gameObject);
				}
				break;
			case ActionType.Dash:
			{
					// dashSide is handed to the Dash state as its parameter.
					controller.stateMachine.TransitionTo(Magic.StateMachine.StateNames.Dash, dashSide);
				
				break;
			}
			case ActionType.Flip:
				float sideFactor = GetFlipSide(controller);
				// Turns only when the sprite faces the other way, so repeating the action does not
				// flip it back.
				if (controller.GetSpriteDirection() != sideFactor)
				{
					controller.FlipCharacter (true);
				}
				
				if (!mutualFlip)
				{
					break;
				}

				GameObject flipObject = Fsm.GetOwnerDefaultTarget(flipTo);
				if (flipObject == null)
				{
					break;
				}

				Custom2DController target = flipObject.GetComponent<Custom2DController>();
				// The second controller is turned to face -sideFactor, opposite the first, so a
				// first controller facing right leaves the target facing left.
				if (target != null && target.GetSpriteDirection() != -sideFactor)
				{
					target.FlipCharacter (true);
				}
				break;
			}
		}

		/// <summary>
		/// Returns 1 for right and -1 for left; FlipToObject uses the sign of the x gap, so a
		/// target at x 3 seen from x 5 gives -1, while a missing target or an equal x gives 1.
		/// </summary>
		private float GetFlipSide(Custom2DController controller)
		{
			if (flipType == FlipType.FlipLeft)
			{
				return -1f;
			}
			if (flipType == FlipType.FlipRight)
			{
				return 1f;
			}

			// else FlipType.FlipToObject
			GameObject flipObject = Fsm.GetOwnerDefaultTarget(flipTo);
			if (flipObject == null)
			{
				return 1f;
			}
			Transform flipTr = flipObject.transform;

			return Mathf.Sign(flipTr.position.x - controller.transform.position.x);
		}
	}
}
