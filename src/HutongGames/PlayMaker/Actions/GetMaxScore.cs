/*
 * Copies the scoring behaviour's minScoreToWin from the GlobalGameplayManager singleton into an
 * int variable and finishes on entry.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Get max Score
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Get max Score")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class GetMaxScore : FsmStateAction
	{
		// Target
		[Tooltip("Max Score will be stored in this")]
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmInt storeScore;
		
		public override void OnEnter()
		{
			// An unset variable skips the read entirely, so the manager is not touched.
			if (!storeScore.IsNone)
			{
				storeScore.Value = SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.minScoreToWin;
			}
			
			Finish();
		}
	}
}
