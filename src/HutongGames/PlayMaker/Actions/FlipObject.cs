/*
 * Mirrors a GameObject horizontally once on enter and then finishes. It uses the object's
 * Custom2DController.FlipCharacter(true) when hasController is set, and otherwise negates the
 * local scale's x.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Flip an object.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Flip an object.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class FlipObject : ComponentAction<Custom2DController>
	{
        #region public members
        [RequiredField]
        public FsmGameObject targetObject;
		/// <summary>
		/// When this is true but the object has no Custom2DController, nothing is flipped; there is
		/// no fallback to the scale route.
		/// </summary>
		public bool hasController;
        #endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
		{
			UnityEngine.GameObject TargetObject = targetObject.Value;
            if (TargetObject)
            {
				if(hasController)
				{
					Custom2DController con = TargetObject.GetComponent<Custom2DController> ();
					if (con) {
						con.FlipCharacter(true);
					}
				}
				else
				{
					// Only x is negated. For example, a scale of (2, 1, 1) becomes (-2, 1, 1), and
					// a second run restores it.
					TargetObject.transform.localScale = new UnityEngine.Vector3 (-TargetObject.transform.localScale.x, 
						TargetObject.transform.localScale.y, TargetObject.transform.localScale.z);
				}
			}
            base.Finish();
		}
		#endregion
	}
}
