/*
 * PlayMaker action that fades the alpha of the owner's SpriteRenderer linearly from its value at
 * state entry to fadeTo over duration seconds, and finishes when the fade is complete.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class FadeSprite : ComponentAction<SpriteRenderer>
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public FsmFloat fadeTo;
        public FsmFloat duration;

        SpriteRenderer spriteRenderer;
        float startTime;
        float startAlpha;

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // UpdateCache fails when the owner has no SpriteRenderer, and then the action finishes
            // without fading.
            if (UpdateCache(go))
            {
                spriteRenderer = go.GetComponent<SpriteRenderer>();
                startTime = Time.time;
                startAlpha = spriteRenderer.color.a;
                return;
            }
            Finish();
        }

        public override void OnUpdate()
        {
            float timePassed = (Time.time - startTime);
            // t is the elapsed fraction capped at 1. For example, with duration 2 and 1 second
            // elapsed, t is 0.5 and alpha sits halfway between startAlpha and fadeTo.
            float t = Mathf.Min(1.0f, timePassed / duration.Value);
            Color spriteColor = spriteRenderer.color;
            spriteColor.a = Mathf.Lerp(startAlpha, fadeTo.Value, t);
            spriteRenderer.color = spriteColor; 
            if (t >= 1f)
                Finish();
        }
    }
}
