/*
 * Pushes the configured loading screen parameters to the player UI on state entry. Unless
 * overrideNextLoading is cleared, it also tells the UI to override the next loading.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Change loading screen parameters.")]
	public class ChangeLoadingScreen : FsmStateAction
	{
		public LoadingScreen.ChangeLoadingScreenParam newParams = new LoadingScreen.ChangeLoadingScreenParam();

		public bool overrideNextLoading = true;

		public override void OnEnter()
		{
			PlayerUI.GetPlayerUI().ChangeLoadingScreen(newParams);
			if (overrideNextLoading)
				PlayerUI.GetPlayerUI().OverrideNextLoading();
		}
	}
}
