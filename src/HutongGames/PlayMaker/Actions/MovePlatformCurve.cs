/*
 * Moves a Rigidbody2D from where it stood on entry toward a target object over a set duration,
 * along a path eased by an animation curve. Each physics step it sets the velocity so the body
 * lands on the next eased point. FixedRunMovePlatformCurve runs on the GlobalGameplayManager
 * singleton. It is started by OnEnter and stopped by OnExit, which also zeroes the velocity. The
 * move ends when the duration runs out, if stopWithTime is set, or when the target is within
 * reachTargetDistance.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip(""),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class MovePlatformCurve: FsmStateAction
	{
		[CheckForComponent(typeof(Rigidbody2D))]
        public FsmOwnerDefault platform;
        public FsmGameObject target;
        public FsmGameObject centerOfMass;
        public FsmAnimationCurve animCurve;
        public FsmFloat duration = 2f;


        public bool stopMovementWhenReachTarget = true;
        public bool stopWithTime = true;
        [HasFloatSlider(0f, 5f), Tooltip("Distance at which the move is considered to reach his target, and the ReachTarget is sent.")]
        public FsmFloat reachTargetDistance = 0.5f;

        public FsmEvent reachTargetEvent;

        
        private Rigidbody2D selfRigidbody;
        private Vector2 initialPos;

        private float currentTime;
        private bool needtostop;

        private Coroutine run;

        WaitForFixedUpdate wait = new WaitForFixedUpdate();

        public MovePlatformCurve()
        {
        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(platform);
            if (go == null)
                Finish();
            else
            {
                selfRigidbody = go.GetComponent<Rigidbody2D>();
            }

            

            // The path starts from this entry position. Its end is read from the target on every
            // step, so a moving target bends the path.
            initialPos = selfRigidbody.position;
            currentTime = 0;
            needtostop = false;

            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);

            run = GlobalGameplayManager.singleton.StartCoroutine(FixedRunMovePlatformCurve());
            base.OnEnter();
        }

        public override void OnExit()
        {
            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);

            selfRigidbody.velocity = Vector2.zero;
            
            base.OnExit();
        }

        private System.Collections.IEnumerator FixedRunMovePlatformCurve()
        {
            while (true)
            {
                // The FsmComponent check also catches a destroyed component, since Unity treats
                // those as null.
                if (Fsm == null || !Fsm.FsmComponent)
                {
                    yield break;
                }

                if (!Fsm.FsmComponent.enabled || !Fsm.GameObject.activeInHierarchy)
                {
                    yield return null;
                    continue;
                }

                // A zero duration would divide by zero in the curve time below, so the loop only
                // waits.
                if (duration.Value == 0f)
                {
                    yield return wait;
                    continue;
                }

                currentTime += Time.fixedDeltaTime;
                if (currentTime > duration.Value)
                {
                    currentTime = duration.Value;
                    if (stopWithTime)
                        needtostop = true;
                }

                // Example with a linear curve, initialPos (0,0), target at (4,0), duration 2 and
                // fixedDeltaTime 0.02: the eased point moves 0.04 units per step, and 0.04 / 0.02
                // gives a velocity of 2 units per second.
                Vector2 currentTarget = Vector2.Lerp(initialPos, target.Value.transform.position, animCurve.curve.Evaluate(currentTime / duration.Value));
               Vector2 diff = currentTarget - selfRigidbody.position; 
                
                if (((Vector2)target.Value.transform.position - selfRigidbody.position).magnitude < reachTargetDistance.Value)
                {
                    needtostop = true;
                }

                // needtostop is cleared only in OnEnter. Once it is set, every later step sends
                // reachTargetEvent again, and with stopMovementWhenReachTarget the body is held on
                // the eased point.
                if (!needtostop)
                {
                    selfRigidbody.velocity = diff / Time.fixedDeltaTime;
                }
                else
                {
                    Fsm.Event(reachTargetEvent);
                    if (stopMovementWhenReachTarget)
                    {
                        selfRigidbody.velocity = Vector2.zero;
                        if ( currentTarget.IsValid())
                            selfRigidbody.MovePosition(currentTarget);
                    }                
                }

                yield return wait;
            }
        }
    }
}
