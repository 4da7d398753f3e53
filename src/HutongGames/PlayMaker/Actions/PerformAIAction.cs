/*
 * Tells an FSM-controlled enemy which action to perform next, with an optional target position and
 * the attack to use, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Make the associated AI perform an action from a selected list.")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class PerformAIAction : ComponentAction<EnemyFSMStateMachine>
	{
		[RequiredField]
		[CheckForComponent(typeof(EnemyFSMStateMachine))]
		public FsmOwnerDefault controllerObject;

		[ObjectType(typeof(EnemyControlledByFSM.Actions))]
		public FsmEnum action;
		public FsmVector2 target;
		public int attackSetIndex;
		public FsmInt attackIndex;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(controllerObject);
			if (UpdateCache(go))
			{
				EnemyFSMStateMachine fsmState = go.GetComponent<EnemyFSMStateMachine>();

				fsmState.controlledByFSM.CurrentAction = (EnemyControlledByFSM.Actions)action.Value;
				// An unset target leaves the enemy's previous target in place.
				if (!target.IsNone)
				{
					fsmState.controlledByFSM.Target = target.Value;
				}
				// A new attack description replaces the previous one each time. randomChoose is
				// always true, and the set index comes from the plain field.
				fsmState.controlledByFSM.Attack = new AttackStateParam
				{
					attackIndex = attackIndex.Value,
					attackSetIndex = attackSetIndex,
					randomChoose = true
				};
			}
			Finish();
		}
	}
}
