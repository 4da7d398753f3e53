/*
 * Switches the boss life bar off through PlayerUI, the same call DisplayBossLifeBar's coroutines
 * make when they end, then finishes.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/UI")]
    [HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class HideBossLifeBar : FsmStateAction
    {
        public override void OnEnter()
        {
            PlayerUI.GetPlayerUI().ActivateBossLifeBar(false);
            this.Finish();
        }

    }
}
