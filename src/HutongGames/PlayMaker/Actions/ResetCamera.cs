/*
 * Resets the player camera by calling its initialization with null, then finishes in the same
 * frame.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Camera")]
    [Tooltip("Reset camera to default.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ResetCamera : FsmStateAction
    {

        public override void OnEnter()
        {
            SingletonNoEdit<PlayerCamera>.singleton.InitializeCamera(null);

            Finish();
        }
    }
}
