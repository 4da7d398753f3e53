using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get the hardware id of a controller.
	/// </summary>
	[Tooltip("Store in variable the current harware Id of a controller")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetControllerHardwareId : FsmStateAction
	{
		#region public members
		[RequiredField]
		public FsmGameObject toLookAt;
		[RequiredField]
		public FsmInt storeId;
		#endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		 public override void OnEnter()
        {
            // The target must be set and is assumed to have a value; a target with no controller
            // leaves the stored id unchanged.
            if (!toLookAt.IsNone && !storeId.IsNone)
            {
                Custom2DController c = toLookAt.Value.GetComponent<Custom2DController>();
                if (c)
                {
                    // The lookup result is assumed non-null for any controller passed here.
                    storeId.Value = PlayerNetSpawner.GetHardWareFromPlayer(c).index;
                }
            }

            base.Finish();
		}
		#endregion
	}
}
