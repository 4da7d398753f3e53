/*
 * Adds one point in the scoring game mode, or removes one when decrementScore is true, then
 * finishes on the same frame. In Player mode the point goes to the controller that owns the target
 * GameObject. In TeamIndex mode it goes straight to the team number held in teamIndex.
 */
using HutongGames.PlayMaker;        //required for all playmaker con
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Trigger a player score
	/// </summary>
    [ActionCategory ("Magic/GameModes")]
    [Tooltip("Add Score")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ScoringModeAction : FsmStateAction
    {
        public enum ScoringMode
        {
            Player,
            TeamIndex
        }

        public ScoringMode scoreMode;

		[Tooltip("The player who score")]
		public FsmGameObject target;
		[Tooltip("The team who score")]
		public FsmInt teamIndex;
		[Tooltip("If set to true, will remove 1 to score instead of adding 1")]
		public FsmBool decrementScore;

		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
		    switch (scoreMode)
            {
                case ScoringMode.Player:
                // default shares the Player branch, so any enum value not listed scores by player.
                default:
                    // Each branch is gated by MagicPlayMakerUtility.IsSafe on its own input
                    // variable. When that check fails, the score is not changed.
                    if (MagicPlayMakerUtility.IsSafe(target))
                    {
                        var controller = FightComponent.TryGetControllerOwner(target.Value);
                        // A target with no owning controller also leaves the score unchanged.
                        if (controller)
                        {
                            SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.AddScore(controller, decrementScore.Value);
                        }
                    }

                    break;
                case ScoringMode.TeamIndex:
                    if (MagicPlayMakerUtility.IsSafe(teamIndex))
                    {
                        SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.AddScore(teamIndex.Value, decrementScore.Value);

                    }
                    break;
            }

            Finish();
        }
    }
}
