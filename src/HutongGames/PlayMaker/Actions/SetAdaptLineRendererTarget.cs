/*
 * PlayMaker action that points the end of the owner's AdaptLineRenderer at the target's transform
 * with an offset, then finishes. Nothing changes when the owner or the component is missing.
 */
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetAdaptLineRendererTarget : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public FsmGameObject target;
        public FsmVector3 offset;

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

            if (go)
            {
                AdaptLineRenderer adapt = go.GetComponent<AdaptLineRenderer>();
                if (adapt)
                {
                    // The target variable must hold a GameObject at this point, because its
                    // transform is read directly.
                    adapt.end = target.Value.transform;
                    adapt.endOffset = offset.Value;
                }
            }
            Finish();
        }
    }
}
