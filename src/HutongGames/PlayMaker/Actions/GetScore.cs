/*
 * Reads a score from the scoring behaviour on the GlobalGameplayManager singleton into storeScore
 * and finishes on entry. scoreMode chooses whether the score belongs to the controller owning the
 * target object or to a team index.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Get Score
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Get Score")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class GetScore : FsmStateAction
	{
		public ScoringModeAction.ScoringMode scoreMode;
		[Tooltip("Wich player to get score")]
		public FsmGameObject target;
		[Tooltip("The team to get score")]
		public FsmInt teamIndex;
		[Tooltip("Score will be stored in this")]
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmInt storeScore;
		
		public override void OnEnter()
		{
			if (!storeScore.IsNone)
			{
				switch (scoreMode) 
				{
					// The default label shares the Player branch, so an unknown mode is treated as
					// a player lookup.
					default:
					case ScoringModeAction.ScoringMode.Player:
						if (!target.IsNone && target.Value)
						{
							Custom2DController controller = FightComponent.TryGetControllerOwner(target.Value);
							// If the target is unset or no controller owns it, storeScore keeps
							// its previous value.
							if (controller) 
							{
								storeScore.Value = SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.GetPlayerScore(controller);
							}
						}
						break;
					case ScoringModeAction.ScoringMode.TeamIndex:
						if (!teamIndex.IsNone)
						{
							storeScore.Value = SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.GetTeamScore(teamIndex.Value);
						}
						break;
				}
			}
			
			Finish();
		}
	}
}
