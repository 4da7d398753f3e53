/*
 * Spins a Rigidbody2D at a constant rate by writing speed into angularVelocity. This happens once
 * per frame from OnUpdate, or once per physics step from a coroutine when fixedUpdate is set. The
 * action never finishes by itself. OnExit only stops the coroutine and does not reset the
 * velocity.
 */
using UnityEngine;
using System;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Make a Object rotate at linear speed."),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class LinearRotatePlatform: FsmStateAction
	{
		[CheckForComponent(typeof(Rigidbody2D))]
		public FsmOwnerDefault platform;		
		public FsmFloat speed;

        /// <summary>
        /// Zeroing angularDrag keeps the written velocity from decaying between writes. The drag is
        /// not restored on exit.
        /// </summary>
        public bool disableAngularDrag;

        public bool fixedUpdate;

        
        private Rigidbody2D selfRigidbody;
        private Coroutine run;

        public LinearRotatePlatform()
        {
        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(platform);
            if (go == null)
                Finish();
            else
                selfRigidbody = go.GetComponent<Rigidbody2D>();

            if (disableAngularDrag)
                selfRigidbody.angularDrag = 0;

            if (fixedUpdate)
            {
                // A loop from an earlier entry is stopped before a new one starts, so two loops
                // never write at once.
                if (run != null)
                    StopCoroutine(run);

                run = StartCoroutine(FixedRun());
            }
        }

        public override void OnExit()
        {
            if (run != null)
                StopCoroutine(run);

            base.OnExit();
        }

        /// <summary>
        /// Turns off the FSM's own fixed-update callbacks; the per-step work goes through FixedRun
        /// instead.
        /// </summary>
        public override void OnPreprocess()
        {
            Fsm.HandleFixedUpdate = false;
        }

        public System.Collections.IEnumerator FixedRun()
        {
            // Waits one physics step before the first write. Rigidbody2D angularVelocity is in
            // degrees per second, so a speed of 90 gives a quarter turn each second.
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            yield return wait;

            while (true)
            {
                DoRotate();
                
                yield return wait;
            }
        }
        
        public override void OnUpdate()
        {
            if (! fixedUpdate)
                DoRotate();
        }

        void DoRotate()
        {
            selfRigidbody.angularVelocity = speed.Value;
        }
    }
}
