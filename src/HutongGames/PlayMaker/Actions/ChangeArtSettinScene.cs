/*
 * Sets the background distance of the scene art settings to a fixed value and finishes at once.
 */
using UnityEngine;
using Magic;
using Magic.Visual;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Magic/Camera")]
	[Tooltip("ChangeArtSettinScene")]
	public class ChangeArtSettinScene : FsmStateAction {

		public float newbackgroundDistance;

		public override void OnEnter()
		{
			ArtSettingManager.ArtsettingScene.backgroundDistance = newbackgroundDistance;
			Finish();
		}
	}
}
