using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get current life points of a controller.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get current life points of a controller.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetControllerLifePoints : FsmStateAction
	{
		#region public members
		[RequiredField]
		public FsmOwnerDefault gameObject;
		[UIHint(UIHint.Variable)]
		public FsmFloat storeLifePoints;
		public bool everyFrame;
		public bool ratio;
		#endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
		{
			GetLifePoints();

			if (!everyFrame)
			{
				base.Finish();
			}
		}

		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnUpdate()
		{
			GetLifePoints();
		}

		private void GetLifePoints()
		{
			UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
            if (go == null)
            {
                return;
            }
            CustomBehavior behavior = go.GetComponent<CustomBehavior>();
            if (behavior == null)
            {
                return;
            }
			// With no output or no health manager the stored value is left as it was, not reset.
			if (this.storeLifePoints.IsNone || behavior.HealthManager == null)
			{
				return;
			}

			// Ratio mode stores the current life as a fraction of full life instead of raw points.
			this.storeLifePoints.Value = ratio ? behavior.HealthManager.CurrentLifeRatio : behavior.HealthManager.CurrentLife;
		}
		#endregion
	}
}
