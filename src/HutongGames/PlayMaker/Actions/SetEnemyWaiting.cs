/*
 * After one frame, puts the controller on the target or its parents into WaitForTrigger, which is
 * the state SetAllEnemiesAlive looks for. It also sets the AliveAnimIndex animator parameter and
 * can flip the character and set its z rotation. A missing target or controller returns without
 * calling Finish.
 */
using UnityEngine;
using System.Collections;
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [Tooltip("Sets an enemy waiting for a SetEnemyAlive action.")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetEnemyWaiting : FsmStateAction
    {


        [RequiredField]
        public FsmGameObject target;
        /// <summary>
        /// Written to the float parameter AliveAnimIndex, so the int is converted to a float.
        /// </summary>
        public int animationIndex;
        public bool flipCharacter;



        public bool changeRotation;
        public float rotationToGo;



        public override void OnEnter()
        {
            if (target.IsNone)
            {
                return;
            }

            if (target.Value == null)
            {
                return;
            }

            Custom2DController controller = target.Value.transform.GetComponentInParent<Custom2DController>();

            StartCoroutine(WaitOneFrameAndApplyParameters(controller));

        }

        IEnumerator WaitOneFrameAndApplyParameters(Custom2DController controller)
        {
            if(controller == null)
            {
                yield break;
            }
            // The parameters are applied one frame after the state is entered; Finish only follows
            // once they are set.
            yield return null;


            controller.Animator.SetFloat("AliveAnimIndex", animationIndex);
            controller.stateMachine.TransitionTo("WaitForTrigger", null, false);

            if (flipCharacter)
            {
                controller.FlipCharacter(false);

            }

            if (changeRotation)
            {
                controller.transform.rotation = Quaternion.Euler(0, 0, rotationToGo);
            }
            Finish();
        }
    }
}
