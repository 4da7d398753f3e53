/*
 * Moves a platform Rigidbody2D on each physics step, either along a fixed direction or toward a
 * target object, and brakes the platform and the bodies registered on it when the move ends.
 * OnEnter loosens the position constraints and starts FixedRunMovePlatform on the
 * GlobalGameplayManager singleton. That loop pushes through AddForceToPlatform. Once within
 * reachTargetDistance of the target, it brakes, sends reachTargetEvent and finishes. With no
 * target the loop never ends by itself. OnExit brakes again when stopWhenReachTarget is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Make a platform move, with rigidbodies on it following."),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class MovePlatform: FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(ApplySimilarForces), typeof(RegisterControllers))]
        [CheckForComponent(typeof(Rigidbody2D))]
        public FsmOwnerDefault platform;
		public FsmFloat speed = 5f;
        public FsmGameObject target;
        public FsmVector2 direction;
        public bool stopWhenReachTarget = true;
        
        [HasFloatSlider(0f, 5f), Tooltip("Distance at which the move is considered to reach his target, and the ReachTarget is sent.")]
        public FsmFloat reachTargetDistance = 0.5f;

        public FsmEvent reachTargetEvent;
        
        private Rigidbody2D selfRigidbody;
        /// <summary>
        /// Bodies registered on the platform, which get the same braking push. GetComponent may
        /// leave this null, and every use checks for that.
        /// </summary>
        private IRegisterControllers applySimilarForces;

        private Coroutine run;

        WaitForFixedUpdate wait = new WaitForFixedUpdate();

        public MovePlatform()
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
                applySimilarForces = go.GetComponent<IRegisterControllers>();
                selfRigidbody = go.GetComponent<Rigidbody2D>();

                // Position is unfrozen for the move. A rotation freeze present on entry, alone or
                // as part of FreezeAll, is kept, and any other setting becomes None.
                if (selfRigidbody.constraints == RigidbodyConstraints2D.FreezeAll
                        || selfRigidbody.constraints == RigidbodyConstraints2D.FreezeRotation)
                        selfRigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
                    else
                        selfRigidbody.constraints = RigidbodyConstraints2D.None;
            }

            // The loop lives on the singleton rather than on the FSM owner, so a loop from a
            // previous entry is stopped first.
            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);

            run = GlobalGameplayManager.singleton.StartCoroutine(FixedRunMovePlatform());
            
        }

        public override void OnExit()
        {
            if (stopWhenReachTarget)
              StopCurrentMovement();

            if (run != null)
                GlobalGameplayManager.singleton.StopCoroutine(run);
        }

        private System.Collections.IEnumerator FixedRunMovePlatform()
        {
            while (true)
            {
                if (Fsm == null)
                    yield break;

                // Because this loop is not tied to the FSM's component, it checks for itself and
                // idles while the FSM or its object is off.
                if (!Fsm.FsmComponent.enabled || !Fsm.GameObject.activeInHierarchy)
                {
                    yield return null;
                    continue;
                }
                
                //No target
                if (target.Value == null || target.IsNone)
                {
                    // direction is not normalized here, so its length scales the push as much as
                    // speed does.
                    AddForceToPlatform(direction.Value * speed.Value);
                }
                else
                {
                    if (target.Value != null)
                    {
                        // Converting to Vector2 drops z, so only the planar distance is compared.
                        Vector2 diff = (target.Value.transform.position - selfRigidbody.transform.position);
                        if (diff.magnitude < reachTargetDistance.Value)
                        {
                            if (stopWhenReachTarget)
                                StopCurrentMovement();
                            // STOP
                            Fsm.Event(reachTargetEvent);
                            // Finish together with yield break ends both the action and this loop
                            // on arrival.
                            Finish();
                            yield break;
                        }
                        else
                        {
                            AddForceToPlatform(diff.normalized * speed.Value);
                        }
                    }
                }

                yield return wait;
            }
        }
        /// <summary>
        /// With a target, riders are pushed back along the platform-to-target line at six times
        /// speed, position is refrozen and velocity zeroed. Here the local direction is that
        /// normalized line, not the direction field. Without a target, -6 times direction times
        /// speed goes to the platform through AddForceToPlatform and to the riders.
        /// </summary>
        void StopCurrentMovement()
        {
            if (!target.IsNone && target.Value != null)
            {
                Vector2 direction = (target.Value.transform.position - selfRigidbody.transform.position).normalized;
                if (applySimilarForces != null)
                    applySimilarForces.AddForceToAll(-6f * direction * speed.Value);

                // Refreezes position, keeping the rotation freeze if one was set on entry (also when
                // braking again on exit after the arrival already froze it all).
                if (selfRigidbody.constraints == RigidbodyConstraints2D.FreezeRotation
                        || selfRigidbody.constraints == RigidbodyConstraints2D.FreezeAll)
                    selfRigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
                else
                    selfRigidbody.constraints = RigidbodyConstraints2D.FreezePosition;

                selfRigidbody.velocity = Vector2.zero;
            }
            else
            {
                Vector2 stopDir = -6 * direction.Value * speed.Value;
                AddForceToPlatform(stopDir);
                if (applySimilarForces != null)
                    applySimilarForces.AddForceToAll(- 6f * direction.Value * speed.Value);
            }
        }

        public virtual void AddForceToPlatform(Vector2 force)
        {
            // Dynamic bodies get mass * drag * force, which under linear drag settles near a
            // velocity equal to force. Example: force (5,0), mass 2 and drag 1 give AddForce
            // (10,0). Zero drag is taken as 0.01 so the push is not zero. Kinematic bodies take
            // force directly as their velocity, and static bodies are left alone.
            if (selfRigidbody.bodyType == RigidbodyType2D.Dynamic)
            {
                float drag = selfRigidbody.drag;
                if (drag == 0)
                    drag = 0.01f;
                selfRigidbody.AddForce(selfRigidbody.mass * drag * force);
            }
            else if (selfRigidbody.bodyType == RigidbodyType2D.Kinematic)
            {
                selfRigidbody.velocity = force;
            }
        }
    }
}
