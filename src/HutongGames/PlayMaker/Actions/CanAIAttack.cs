/*
 * Checks whether an AI2DController can use a given attack and writes the answer to storeResult,
 * either once or after every physics step when everyFrame is set. The check calls
 * VisibilityUtility.CanUseAttack with an attack description rebuilt from the current indices. The
 * repeating check runs in a coroutine that OnExit stops.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Check wether a NPC can attack this frame (or every frame).")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class CanAIAttack : ComponentAction<AI2DController>
	{
		[RequiredField]
		[CheckForComponent(typeof(AI2DController))]
		public FsmOwnerDefault controllerObject;
		public int attackSetIndex;
		public FsmInt attackIndex;

		[UIHint(UIHint.Variable)]
		public FsmBool storeResult;
		public bool everyFrame;

		private AttackStateParam attack;
		private Coroutine run;

		/// <summary>
		/// Each read refreshes the cached attack with the current attackIndex, the fixed
		/// attackSetIndex and randomChoose set to true.
		/// </summary>
		private AttackStateParam Attack
		{
			get
			{
				attack.attackIndex = attackIndex.Value;
				attack.attackSetIndex = attackSetIndex;
				attack.randomChoose = true;
				return attack;
			}
		}

		public override void Awake()
		{
			// The FSM's fixed-update handling is switched off, and the repeated checks come from
			// the coroutine's WaitForFixedUpdate loop instead.
			Fsm.HandleFixedUpdate = false;
		}

		public override void OnExit()
		{
			if (run != null)
			{
				StopCoroutine(run);
			}
			base.OnExit();
		}

		public override void OnEnter()
		{
			Check();

			// Without a result variable or everyFrame there is nothing to keep updating, so the
			// single check above is enough.
			if (storeResult.IsNone || !everyFrame)
			{
				Finish();
			}
			else
			{
				if (run != null)
				{
					// Any coroutine still running from an earlier entry is stopped before a new
					// one starts.
					StopCoroutine(run);
				}
				run = StartCoroutine(FixedRun());
			}
		}

		public System.Collections.IEnumerator FixedRun()
		{
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			// OnEnter has already checked once, so the loop waits one physics step before its
			// first check.
			yield return wait;

			while (true)
			{
				Check();
				yield return wait;
			}
		}

        void Check()
        {
            var go = Fsm.GetOwnerDefaultTarget(controllerObject);
            if (!UpdateCache(go))
            {
                // An unresolved object leaves storeResult as it was.
                return;
            }

            var aiController = go.GetComponent<AI2DController>();

            storeResult.Value = VisibilityUtility.CanUseAttack(aiController, Attack);
		}
    }
}
