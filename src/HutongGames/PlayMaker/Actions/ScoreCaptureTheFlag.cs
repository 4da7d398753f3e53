/*
 * Adds a capture-the-flag score for the controller that owns the target GameObject, then finishes
 * on the same frame. A missing target scores nothing, and so does a target for which
 * TryGetControllerOwner finds no controller.
 */
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Trigger a player score
	/// </summary>
    [ActionCategory ("Magic/GameModes")]
    [Tooltip("Add Score")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ScoreCaptureTheFlag : FsmStateAction
    {
		[Tooltip("The player who score")]
		public FsmGameObject target;

		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
            // This check comes first so that the owner lookup is never given an empty target.
            if (!target.Value)
            {
				Finish();
				return;
            }
            var controller = FightComponent.TryGetControllerOwner(target.Value);
            if (controller)
            {
                SingletonMagic<GlobalGameplayManager>.singleton.captureTheFlagBehavior.AddScore(controller);
            }
		    Finish();
        }
    }
}
