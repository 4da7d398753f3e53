/*
 * Wakes one enemy, using the controller on the target or its parents. It either switches at once
 * to Idle and stateToGo, or fires the Alive trigger and moves to stateToGo once layer 0 reaches
 * Idle or Falling. finishAfterAnim decides whether Finish waits for that coroutine or is called
 * right after it starts. Finish is never called when the target is unset, or when finishAfterAnim
 * is on and no target object, controller or Animator is found.
 */
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetEnemyAlive : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Enemy to set alive.")]
        public FsmGameObject target;

        public bool skipTransition = false;
        public string stateToGo = "NormalMovement";
        public bool finishAfterAnim = true;

        public override void OnEnter()
        {
            if (target.IsNone)
            {
                return;
            }
            ActivateController();

            if(!finishAfterAnim)
                Finish();


        }

        void ActivateController()
        {
            GameObject controllerGo = target.Value;

            if (controllerGo == null)
            {
                return;
            }
            Custom2DController controller = controllerGo.transform.GetComponentInParent<Custom2DController>();
            if (!controller || !controller.Animator)
            {
                return;
            }

            if (skipTransition)
            {
                controller.AnimatorPlay("Idle");
                controller.stateMachine.TransitionTo(stateToGo, null, false);
                Finish();
            }
            else
            {
                
                // A trigger is used here, so the Animator controller itself decides the transition
                // into the Alive state.
                controller.Animator.SetTrigger("Alive");
                StartCoroutine(OnAnimEnds(controller));
            }
        }

        IEnumerator OnAnimEnds(Custom2DController controller)
        {
            if (controller.Animator == null)
            {
                yield break;
            }
            // If layer 0 never reaches Idle or Falling, this waits without limit.
            while (!controller.Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && !controller.Animator.GetCurrentAnimatorStateInfo(0).IsName("Falling"))
            {
                yield return null;
            }
            controller.stateMachine.TransitionTo(stateToGo, null, false);
            if(finishAfterAnim)
                Finish();
        }
    }
}
