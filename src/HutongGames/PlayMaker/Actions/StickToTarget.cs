/*
 * Pulls a Rigidbody2D onto a target object on each physics step by setting its velocity to cover
 * the whole remaining gap in one step. While the target is within reachTargetDistance, every step
 * sends reachTargetEvent and holds the body still. FixedRun is started with the action's own
 * StartCoroutine in OnEnter and stopped in OnExit, and it never ends by itself.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Try Stick to a target using physics"),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class StickToTarget: FsmStateAction
    {
        [CheckForComponent(typeof(Rigidbody2D))]
        public FsmOwnerDefault myObject;
        public FsmGameObject target;

        [HasFloatSlider(0f, 5f), Tooltip("Distance at which the move is considered to reach his target, and the ReachTarget is sent.")]
        public FsmFloat reachTargetDistance = 0.5f;

        public FsmEvent reachTargetEvent;

        private Rigidbody2D selfRigidbody;
        private IRegisterControllers applySimilarForces;

        private Vector2 initialPos;
        private Vector2 targetPos;
        
        private bool needtostop;

        private Coroutine run;
        public StickToTarget()
        {
        }

        public override void OnPreprocess()
        {
            // Turns off the FSM's own fixed-update callbacks; FixedRun does the per-step work.
            Fsm.HandleFixedUpdate = false;
        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(myObject);
            if (go == null)
                Finish();
            else
            {
                applySimilarForces = go.GetComponent<IRegisterControllers>();
                selfRigidbody = go.GetComponent<Rigidbody2D>();
            }           

            // A loop from an earlier entry is stopped before a new one starts, so two loops never
            // set the velocity at once.
            if (run != null)
                StopCoroutine(run);

            run = StartCoroutine(FixedRun());

            base.OnEnter();
        }

        public override void OnExit()
        {
            if (run != null)
                StopCoroutine(run);

            base.OnExit();
        }

        public System.Collections.IEnumerator FixedRun()
        {
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            yield return wait;
            while (true)
            {

                // Read again on every step, so a moving target is followed.
                Vector3 diff = (target.Value.transform.position - selfRigidbody.transform.position); 

                if (diff.magnitude < reachTargetDistance.Value)
                {
                    Fsm.Event(reachTargetEvent);
                    selfRigidbody.velocity = Vector2.zero;
                }
                else
                {
                    // Example: a gap of (1,0) with fixedDeltaTime 0.02 gives a velocity of (50,0),
                    // which moves the body the full unit in one step unless something blocks it.
                    selfRigidbody.velocity = (Vector2)diff / Time.fixedDeltaTime;
                }

                yield return wait;
            }
        }
    }
}
