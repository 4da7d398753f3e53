/*
 * Swings an object back and forth forever between LowerAngle and UpperAngle, measured from its
 * starting z angle, using the easing of the EaseFsmAction base class. base.OnUpdate advances the
 * ease into resultFloats[0]. The angle is applied either by MoveRotation in OnUpdate or, with
 * usePhysics, as an angular velocity from a fixed-step coroutine. Each time the ease reports
 * finished, the direction flips and the ease restarts, so the action never finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Input)]
    [HelpUrl("http://hutonggames.com/playmakerforum/index.php?topic=4758.0")]
    [Tooltip("...")]
    /// <summary>
    /// Same as the normal RotateTo easetype but with 2D
    /// </summary>
	public class OscillatingRotation : EaseFsmAction
	{
    public FsmGameObject objectToRotate;
		public float LowerAngle = -45f;
    public float UpperAngle = 45f;

    public bool usePhysics;
		/// <summary>
		/// The start angle is mapped into -180..180 so the eased offset adds to a signed value; for
		/// example, 350 becomes -10.
		/// </summary>
		private float initialAngle;
    private Rigidbody2D rigidbody2D;

    private Coroutine run;

    public override void OnPreprocess()
    {
        // Turns off the FSM's own fixed-update callbacks; FixedRun does the physics work instead.
        Fsm.HandleFixedUpdate = false;
    }

		public override void OnEnter()
		{
			if (objectToRotate.IsNone)
			{
				return;
			}

			rigidbody2D = objectToRotate.Value.GetComponent<Rigidbody2D>();
			fromFloats = new float[1];
			fromFloats[0] = LowerAngle;
			toFloats = new float[1];
			toFloats[0] = UpperAngle;
			resultFloats = new float[1];
			resultFloats[0] = LowerAngle;

			initialAngle = objectToRotate.Value.transform.rotation.eulerAngles.z;
			if (initialAngle > 180)
				initialAngle = initialAngle - 360;

            // Placing centerOfMass at zero makes the physics spin pivot on the body's origin.
            if (usePhysics)
                rigidbody2D.centerOfMass = Vector2.zero;

            if (usePhysics)
            {
                if (run != null)
                    StopCoroutine(run);

                run = StartCoroutine(FixedRun());
            }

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
                if (!finished)
                {
                    float targetAngle = initialAngle + resultFloats[0];
                    float currentAngle = rigidbody2D.transform.rotation.eulerAngles.z;
                    if (currentAngle > 180)
                        currentAngle -= 360;

                    // DeltaAngle takes the shortest signed turn, and dividing by the step gives
                    // the angular velocity that closes the gap in one step. For example, being 3
                    // degrees off with fixedDeltaTime 0.02 gives 150 degrees per second.
                    float diff = Mathf.DeltaAngle(currentAngle, targetAngle);
                    diff /= Time.fixedDeltaTime;
                    rigidbody2D.angularVelocity = diff;
                }
                else
                {
                    // infinite loop, change parameters
                    reverse.Value = !reverse.Value;
                    runningTime = 0.0f;
                    percentage = reverse.IsNone ? 0.0f : (reverse.Value) ? 1.0f : 0.0f;
                    finishAction = false; // make sure the loop action can run again
                    finished = false;
                    isRunning = true;
                }

                yield return wait;
            }
        }
        
        public override void OnUpdate()
        {
            base.OnUpdate();
            // With usePhysics set, the coroutine applies the angle, but base.OnUpdate above still
            // advances the ease each frame.
            if (usePhysics)
                return;

            rigidbody2D.MoveRotation(initialAngle + resultFloats[0]);

            if (finished)
            {
                // infinite loop, change parameters
                reverse.Value = !reverse.Value;
                runningTime = 0.0f;
                percentage = reverse.IsNone ? 0.0f : (reverse.Value) ? 1.0f : 0.0f;
                finishAction = false; // make sure the loop action can run again
                finished = false;
                isRunning = true;
            }
        }
	}
}
