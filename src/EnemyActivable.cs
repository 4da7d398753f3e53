/*
 * Prepares enemy characters and later wakes them. On init, each Custom2DController, given directly
 * or found on a GameObject, gets its settings a frame later: the AliveAnimIndex float, a switch to
 * WaitForTrigger, an optional flip and an optional Z rotation. On activation it either plays Idle
 * and enters stateToGo at once, or fires the Alive trigger and waits for Idle before entering
 * stateToGo. Deactivation does nothing.
 */
using Magic.Helpers;
using System;
using System.Collections;
using UnityEngine;

	[AddComponentMenu("Activable/EnemyActivable")]
	[Serializable]
	public class EnemyActivable : ReferenceActivable
	{
		[Header("Enemy")]
        public bool flipCharacter;

        /// <summary>
        /// Written to the animator float AliveAnimIndex; 0 to 9 gives ten choices.
        /// </summary>
        [Range(0,9)]
        public int animationIndex;
        public bool skipTransition;

        public bool changeRotation;
        /// <summary>
        /// Used only when changeRotation is set, as the Z angle in degrees.
        /// </summary>
        [DisableOnCondition("changeRotation",true)]
        public float rotationToGo;
        
        public string stateToGo = "NormalMovement";

        private static readonly Type[] compatibleTypes = {
            typeof(GameObject),
            typeof(Reference),
            typeof(Custom2DController)
        };

        public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

        public override void OnEnable() {
            initCallbacks[typeof(Custom2DController)] = reference => {
                ApplyParameters((Custom2DController)reference);
            };
            initCallbacks[typeof(GameObject)] = reference => {
                // GetComponent may give null; the coroutine's check after the wait then ends it.
                ApplyParameters(((GameObject)reference).GetComponent<Custom2DController>());
            };
    
            activationCallbacks[typeof(Custom2DController)] = ActivateController;
            activationCallbacks[typeof(GameObject)] = ActivateGameObject;

            base.OnEnable();
        }

        IEnumerator WaitOneFrameAndApplyParameters(Custom2DController controller)
        {
            // Settings land one frame after init, and the controller can be destroyed or missing
            // by then, so it is checked after the wait.
            yield return null;
            if (!controller) {yield break;}
            controller.Animator.SetFloat("AliveAnimIndex", animationIndex);
            controller.stateMachine.TransitionTo("WaitForTrigger");
            if (flipCharacter)
            {
                controller.FlipCharacter();
            }

            if (changeRotation)
            {
                controller.transform.rotation = Quaternion.Euler(0,0,rotationToGo);
            }
        }

        private void ApplyParameters (Custom2DController controller)
        {
            StartCoroutine(WaitOneFrameAndApplyParameters(controller));
        }

        private void ActivateGameObject(bool activated, UnityEngine.Object reference) {
			GameObject go = reference as GameObject;
			if (!go) {
				return;
			}
			Custom2DController c = go.GetComponent<Custom2DController>();
			if (c) {
				ActivateController(activated, c);
			}
		}

		private void ActivateController(bool activated, UnityEngine.Object reference) {
			if (!activated) {
				return;
			}
            var c = reference as Custom2DController;

            if (!c || !c.Animator) { return; }

            if (skipTransition)
            {
                c.AnimatorPlay("Idle");
                c.stateMachine.TransitionTo(stateToGo);
            }
            else
            {
                c.Animator.SetTrigger("Alive");
                StartCoroutine(OnAnimEnds(c));
            }
			
		}

        IEnumerator OnAnimEnds(Custom2DController controller)
        {
            if(controller.Animator == null){yield break;}
            // Polls layer 0 once per frame until Idle is current; if the animator is destroyed the
            // loop ends and the state change still happens.
            while(controller.Animator && ! controller.Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")){yield return null;}
            controller.stateMachine.TransitionTo(stateToGo);
        }

    }
