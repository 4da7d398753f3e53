using HutongGames.PlayMaker;
using VelveTec;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get closest player to a given GameObject.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get closest player to a given GameObject.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetClosestPlayer : FsmStateAction
	{
		#region public members
		[RequiredField]
		public FsmOwnerDefault gameObject;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storePlayer;
		public bool everyFrame;
		#endregion

		#region Actions code
		/// <summary>
		/// Called when a state is activated in the editor
		/// </summary>
		public override void OnEnter()
		{
			FindClosest();

			if (!everyFrame)
			{
				base.Finish();
			}
		}

		/// <summary>
		/// Called at each tick of the FSM
		/// </summary>
		public override void OnUpdate()
		{
			FindClosest();
		}

		private void FindClosest()
		{
			if (this.storePlayer.IsNone)
			{
				return;
			}

            // The output is cleared first, so it stays null when the owner is missing or no player
            // is spawned.
            storePlayer.Value = null;

			var players = PlayerNetSpawner.SpawnedPlayers;

			UnityEngine.GameObject gameobj = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
            if (gameobj == null)
            {
                return;
            }

            // Distance is measured from the owner's current position on each call, so with every
            // frame the result follows movement.
            Custom2DController closest = TordeLinGeometry.GetClosestController(players, gameobj.transform.position);
			if (closest != null)
			{
                storePlayer.Value = closest.gameObject;
			}
		}
		#endregion
	}
}
