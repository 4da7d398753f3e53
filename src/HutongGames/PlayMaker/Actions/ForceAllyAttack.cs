/*
 * Makes a controller fire a projectile attack along a trajectory through its FollowAlly state.
 * This happens only when the EnemiesPasivity special rule is active and the controller can become
 * an ally. The direction comes from the target object when one is set, and otherwise from
 * baseTrajectory. It is packed into a reused TrajectoryParam together with an absolute aim point.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Force an ally to attack in a given direction
    /// </summary>
    [ActionCategory("Magic/Controller")]
    [Tooltip("Force Ally Attack.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ForceAllyAttack : FsmStateAction {
        #region public members
        [RequiredField]
        public FsmOwnerDefault targetObject;
        public UnityEngine.Vector2 baseTrajectory;
        public FsmGameObject target;
        #endregion

        /// <summary>
        /// A single instance is reused across entries, and its fields are overwritten on each
        /// OnEnter.
        /// </summary>
        TrajectoryParam param = new TrajectoryParam();

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
		{
            UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(targetObject);
            // Returning here skips Finish, so the action stays active when the owner cannot be
            // resolved.
            if (go == null) {
                return;
            }
            if (!target.IsNone && target.Value != null) {
                // The offset from the owner to the target is written into the baseTrajectory field
                // itself, so it persists for later entries in which the target is none.
                baseTrajectory = target.Value.transform.position - go.transform.position;
            }
            param.baseTrajectory = baseTrajectory;

			// The aim point is the owner position plus the trajectory, with z dropped by the
			// Vector2 cast. For example, an owner at (1, 2) with trajectory (3, -1) aims at (4,
			// 1).
			param.target = (UnityEngine.Vector2)go.transform.position + baseTrajectory;
			param.setZToZero = false;
            param.overrideTarget = true;
            param.initialForceFactor = 1f;
            AI2DController controller = go.GetComponent<AI2DController>();

            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) &&
			    controller.canBecomeAlly)
			{
				EnemyGroundFollowAllyState followAllyState = controller.stateMachine.GetState("FollowAlly") as EnemyGroundFollowAllyState;
                if (followAllyState != null) {
                    // The sign of x gives the facing: -1 for leftward and 1 otherwise, since
                    // Mathf.Sign returns 1 for zero.
                    followAllyState.AttackProjectileThisDir(param, UnityEngine.Mathf.Sign(baseTrajectory.x));   
                }
			}
			base.Finish();
		}

		#endregion
	}
}
