/*
 * Turns a Rigidbody2D from its current z angle to a goal angle over a set duration. An animation
 * curve shapes the motion, which is driven through angularVelocity on each physics step. The goal
 * is either the current angle plus angle, or the angle that points the body's up axis at target,
 * as seen from the body or from its chosen center of mass. OnEnter computes the angles and starts
 * FixedRun on the GlobalGameplayManager singleton. OnExit stops the loop and zeroes the spin.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Make a Object rotate and look at target."),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class LookAtTarget: FsmStateAction
	{
		[CheckForComponent(typeof(Rigidbody2D))]
        public FsmOwnerDefault platform;
		public FsmGameObject target;
        public FsmFloat angle;

        public FsmGameObject centerOfMass;
        public FsmAnimationCurve animCurve;
        public FsmFloat duration = 2f;

        public FsmEvent reachTargetEvent;
        
        private Rigidbody2D selfRigidbody;
        private IRegisterControllers applySimilarForces;

        private float initialAngle;
        private float targetAngle;

        private bool needtostop;
        /// <summary>
        /// Holds the eased angle of the previous step, so each step asks only for the increment
        /// since then.
        /// </summary>
        private float lastAngle;
        private float currentTime;

        private Coroutine run;

        WaitForFixedUpdate wait = new WaitForFixedUpdate();

        public LookAtTarget()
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
            GameObject go = Fsm.GetOwnerDefaultTarget(platform);
            if (go == null)
                Finish();
            else
            {
                applySimilarForces = go.GetComponent<IRegisterControllers>();
                selfRigidbody = go.GetComponent<Rigidbody2D>();
            }

           

            // Moving centerOfMass to the chosen object makes the body spin around it, and the aim
            // is then measured from that point too.
            Vector3 centerPos = selfRigidbody.transform.position; 
            if (!centerOfMass.IsNone && centerOfMass.Value != null)
            {   
                selfRigidbody.centerOfMass = selfRigidbody.transform.InverseTransformPoint(centerOfMass.Value.transform.position);
                centerPos = centerOfMass.Value.transform.position;
            }

            initialAngle = selfRigidbody.transform.rotation.eulerAngles.z;
            if (target.IsNone || target.Value == null)
                targetAngle = initialAngle + angle.Value;
            else
            {
                Vector3 dir = target.Value.transform.position - centerPos;
                dir.Normalize();
                targetAngle = initialAngle + MagicGeometry.AngleBetweenVector2(selfRigidbody.transform.up, dir);
            }
            lastAngle = initialAngle;
            currentTime = 0;

            needtostop = false; //FOR Fixed UPDATE

            // The coroutine lives on the singleton rather than on the FSM owner, so a loop from an
            // earlier entry must be stopped before a new one starts.
            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);

            run = GlobalGameplayManager.singleton.StartCoroutine(FixedRun());

            base.OnEnter();
        }

        public override void OnExit()
        {
            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);

            //Lock ...
            selfRigidbody.angularVelocity = 0;

            base.OnExit();
        }

        public override void OnUpdate()
        {
            // Starts the loop only if run was never set. Stopping a coroutine does not clear run.
            if (run == null)
                run = GlobalGameplayManager.singleton.StartCoroutine(FixedRun());

            base.OnUpdate();
        }

        public System.Collections.IEnumerator FixedRun()
        {
            yield return wait;
            while (true)
            {
                // Because the singleton runs this loop, disabling the FSM or its object does not
                // pause it. The loop checks for that itself and idles one frame at a time.
                if (Fsm == null)
                    yield break;

                if (!Fsm.FsmComponent.enabled || !Fsm.GameObject.activeInHierarchy)
                {
                    yield return null;
                    continue;
                }



                currentTime += Time.fixedDeltaTime;
                if (currentTime > duration.Value)
                {
                    currentTime = duration.Value;
                }

                // Example with a linear curve, initialAngle 10, targetAngle 100, duration 2 and
                // fixedDeltaTime 0.02: each step advances the eased angle by 0.9 degrees, and 0.9
                // / 0.02 gives 45 degrees per second, which covers that increment in exactly one
                // step.
                float currentTargetAngle = Mathf.Lerp(initialAngle, targetAngle, animCurve.curve.Evaluate(currentTime / duration.Value));
               float currentAngle = lastAngle;
                
                
                float torque =  currentTargetAngle - currentAngle;
                lastAngle = currentTargetAngle;

                if (! needtostop)
                {
                    
                    selfRigidbody.angularVelocity = torque / Time.fixedDeltaTime;
                    // currentTime was clamped by assignment, so this exact comparison holds on the
                    // last step. Every step after it sends reachTargetEvent and pins the body at
                    // the final angle until the state exits.
                    if (currentTime == duration.Value)
                    {
                        needtostop = true;
                    }
                }
                else
                {
                    Fsm.Event(reachTargetEvent);
                    selfRigidbody.angularVelocity = 0;
                    selfRigidbody.MoveRotation(currentTargetAngle);
                }

                yield return wait;
            }
        }
    }
}
