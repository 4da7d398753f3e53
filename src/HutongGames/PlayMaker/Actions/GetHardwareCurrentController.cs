/*
 * Tracks which controller a hardware index currently drives and fires an event when that changes.
 * OnEnter captures the index once. Each OnUpdate then scans
 * PlayerNetSpawner.ActiveHardwareController for that index and stores the spawned player's
 * GameObject, or null. It sends onChangePlayer when the stored object differs from the previous
 * value.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get the current controller of a hardware.
	/// </summary>
	[Tooltip("Store in variable the current controller (controlled, transfromed) of an hardware")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetHardwareCurrentController : FsmStateAction
	{
        #region public members
        [RequiredField]
	    public FsmInt controllerIndexToLookAt;
		[RequiredField]
		public FsmGameObject storeCurrentPlayer;

        public FsmEvent onChangePlayer;
        #endregion

        /// <summary>
        /// Captured on enter, so later changes to controllerIndexToLookAt take effect only after
        /// the state is entered again.
        /// </summary>
        private int initialHardwareId;
        Custom2DController lastController;

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
        {
            if (!controllerIndexToLookAt.IsNone)
            {
                initialHardwareId = controllerIndexToLookAt.Value;
            }
            else
            {
                // With no index set, the action finishes at once and never scans.
                base.Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // If no entry matches, the output and event stay as they were. If several match, each
            // is processed in order and the last one sets the stored value.
            foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.ActiveHardwareController)
            {
                if (hard.index == this.initialHardwareId)
                {
                    UnityEngine.GameObject old = storeCurrentPlayer.Value;
                    this.lastController = hard.spawnedPlayer;
                    // Unity's object truth test treats a destroyed controller as false, so null is
                    // stored for it.
                    if (this.lastController) {
						this.storeCurrentPlayer.Value = this.lastController.gameObject;
					}else{
						this.storeCurrentPlayer.Value = null;
					}
                    // The comparison is against the value before this update. For example, going
                    // from null to a player fires the event on the first update after enter.
                    if (old != storeCurrentPlayer.Value && onChangePlayer != null)
                    {
                        base.Fsm.Event(this.onChangePlayer);
                    }
                }
            }
        }
		#endregion
	}
}
