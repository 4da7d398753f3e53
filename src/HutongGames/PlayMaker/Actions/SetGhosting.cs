/*
 * Turns ghosting on or off for the Custom2DController on the target, passing the configured
 * SkeletonGhostParameters. An unset target or activate flag ends the action without any change.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [Tooltip("Change Ghosting of controller")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetGhosting : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The target that will activate ghosting")]
        public FsmGameObject target;

        [Tooltip("If set to false, will remove ghosting")]
        public FsmBool activate;

        [Tooltip("new parameters")]
        public SkeletonGhostParameters skeletonGhostParameters;

        public override void OnEnter()
        {
            if(target == null ||target.IsNone || activate == null || activate.IsNone) 
            {
                Finish();
                return;
            }
            Custom2DController controller = target.Value.GetComponent<Custom2DController>();
            // A target without a Custom2DController is ignored, and Finish is called either way.
            if(controller)
            {
                controller.SetGhosting(activate.Value, skeletonGhostParameters);
            }
            Finish();
        }
    }
}
