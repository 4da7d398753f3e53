/*
 * Copies a controller's left or right stick input into an FSM Vector2, optionally normalized, once
 * or every frame. The left stick reads horizontal and vertical from inputHandler.data. The right
 * stick reads dash and verticalDash.
 */
using VelveTec;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get current stick value of a controller.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get current stick value of a controller.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetControllerStickValues : FsmStateAction
	{
		#region public members
		[RequiredField]
		public FsmOwnerDefault gameObject;
        public StickType stickType;
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeStickValue;
        /// <summary>
        /// On by default. Normalizing scales any nonzero input to length 1; for example, (0.3, 0.4)
        /// becomes (0.6, 0.8). A zero input stays zero under Unity's normalized.
        /// </summary>
        public bool normalizedValue = true;
        public bool everyFrame;

        public enum StickType
        {
            Left = 0,
            Right = 1
        }
        #endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
		{
			GetStickValue();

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
			GetStickValue();
		}

		private void GetStickValue()
		{
			UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			// A missing owner or an output set to none leaves the variable untouched.
			if (go == null ||  this.storeStickValue.IsNone)
            {
                return;
            }
            Custom2DController controller = go.GetComponent<Custom2DController>();
			// Controllers without an inputHandler are skipped, so the stored value is not cleared.
			if (controller == null || controller.inputHandler == null)
			{
				return;
			}

            switch(stickType)
            {
                case StickType.Left:
                // default shares the Left section, so any undefined enum value reads the left
                // stick.
                default:
                    UnityEngine.Vector2 val = new UnityEngine.Vector2(controller.inputHandler.data.horizontal, controller.inputHandler.data.vertical);
                    if(normalizedValue) {
                        val = val.normalized;
                    }
                    this.storeStickValue.Value = val;
                    break;
                case StickType.Right:
                    // val is declared in the first section and reused here, which C# allows
                    // because switch sections share one scope.
                    val = new UnityEngine.Vector2(controller.inputHandler.data.dash, controller.inputHandler.data.verticalDash);
                    if(normalizedValue) {
                        val = val.normalized;
                    }
                    this.storeStickValue.Value = val;
                    break;
            }
		}
		#endregion
	}
}
