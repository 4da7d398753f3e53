/*
 * Stores a random entry of PlayerNetSpawner.SpawnedPlayers in an FSM variable once on enter and
 * finishes. It leaves null when the list is missing, empty or the chosen entry is null.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get a random alive player.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get a random alive player.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetRandomAlivePlayer : FsmStateAction
    {
        #region public members
        [UIHint(UIHint.Variable)]
        public FsmGameObject storePlayer;
		#endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		public override void OnEnter()
		{
			GetRandomPlayer();
			base.Finish();
		}

		private void GetRandomPlayer()
		{
			if (this.storePlayer.IsNone)
			{
				return;
			}

            // The output is cleared first, so every early return leaves it null.
            storePlayer.Value = null;

			var players = PlayerNetSpawner.SpawnedPlayers;

            if (players==null||players.Count==0) {
                return;
            }
            // The integer overload of Random.Range excludes the maximum, so with 3 players it
            // yields 0, 1 or 2.
            int random = Random.Range(0, players.Count);
            Custom2DController chosen = players[random];
			if (chosen != null){
                storePlayer.Value = chosen.gameObject;
			}
		}
		#endregion
	}
}
