/*
 * Runs the player state for being grabbed and having to break free with input. Enter turns off
 * player inputs, plays the grabbed animation and spawns a UI prefab over the player.
 * FixedUpdateState reads the GrabbedNeedInputParam stored by GetTransitionParam for damage per
 * second, input type and inputs still needed, so that parameter must arrive before the first fixed
 * step. When the count reaches zero, it removes the UI and plays the liberation animation. It
 * waits for that animation to start and then to end, then sends the liberation message and returns
 * to NormalMovement. Exit restores inputs and destroys any leftover UI.
 */
using System;
using UnityEngine;
using Magic.Helpers;
using Magic.StateMachine;

[System.Serializable]
public class PlayerState_Grabbed_NeedInput : State
    {
        public Vector3 UI_offset = Vector3.zero;
        public GameObject UIprefab = null;
        private PlayerStateMachine_Generic playerStatemachine;
        private PlayerControllerCustom controller;
        private GrabbedNeedInputParam grabbedNeedInputParam;

        /// <summary>
        /// Spawned on Enter; destroyed when liberation starts or on Exit, whichever comes first.
        /// </summary>
        private GameObject UI_Input_Instantiated = null;

        /// <summary>
        /// Set when the count reaches zero; it also stops the per-step damage.
        /// </summary>
        private bool startedLiberation = false;
        /// <summary>
        /// Set only once the animator reports the tagged liberation state, so the end check cannot
        /// pass before the crossfade takes effect.
        /// </summary>
        private bool startedLiberationAnim = false;

        /// <summary>
        /// Side of the last counted stick push, -1 or +1; 0 means none yet, so the first strong
        /// push always counts.
        /// </summary>
        private float lastStickDirection = 0;

        public PlayerState_Grabbed_NeedInput()
        {
        }

        public override void Init()
        {
            // The cast throws unless the owning machine is a PlayerStateMachine_Generic.
            playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
            controller = playerStatemachine.controller;

            base.Init();
        }

        public override void Enter()
        {
            controller.EnableInputs = false;
            controller.FightP.canAnimationBeInterruptedByHit = false;

            EventManager.SendMessage(CustomMessage.PlayerTransform);

            Sprite sprite = null;
            controller.AnimatorCrossFade("GrabbedInputNeeded", 0.2f);

            startedLiberation = false;
            startedLiberationAnim = false;

            // Reset so that each new grab starts its alternation afresh.
            lastStickDirection = 0;

            UI_Input_Instantiated = GameObject.Instantiate(UIprefab);
            UI_Input_Instantiated.name = "UI_PlayerState_Grabbed_NeedInput_" + controller.gameObject.name;
            var renderer = UI_Input_Instantiated.GetComponent<SpriteRenderer>();
            if (sprite != null) renderer.sprite = sprite;
            UI_Input_Instantiated.transform.position = playerStatemachine.controller.transform.position + UI_offset;

            base.Enter();
        }

        public override void UpdateState()
        {

            base.UpdateState();
        }

        public override void FixedUpdateState()
        {
            // Damage is scaled per fixed step: 10 per second with a 0.02 step deals 0.2 per step.
            if(!startedLiberation && grabbedNeedInputParam.damagePerSecond > 0) {
                controller.HealthManager.ApplyDamage(grabbedNeedInputParam.damagePerSecond * Time.fixedDeltaTime, null);
            }

            // Uses <= so a param that arrives with zero or fewer inputs goes straight to
            // liberation.
            if (grabbedNeedInputParam.neededInputsCount<=0)
            {
                if (!startedLiberation)
                {
                    if (UI_Input_Instantiated)
                    {
                        GameObject.Destroy(UI_Input_Instantiated);
                        UI_Input_Instantiated = null;
                    }
                    startedLiberation = true;
                    controller.AnimatorCrossFade("GrabbedInputNeeded_Liberation", 0.1f);
                }
                else
                if (!startedLiberationAnim) {
                    // Each branch advances one phase per fixed step: start the crossfade, detect
                    // the state, then detect its end.
                    if (controller.IsAnimatorStateWithTagActive( "GrabbedInputNeeded_Liberation")) {
                        startedLiberationAnim = true;
                    }
                } else
                if (!controller.IsAnimatorStateWithTagActive("GrabbedInputNeeded_Liberation"))
                    {
                        EventManager.SendMessage(controller, CustomMessage.PlayerGrabbedNeededInputLiberation);
                        playerStatemachine.TransitionTo("NormalMovement");
                        return;
                    }
            } else {
                // The UI follows the player only while counting, since liberation destroys it.
                UI_Input_Instantiated.transform.position = playerStatemachine.controller.transform.position + UI_offset;

                switch (grabbedNeedInputParam.type)
                {
                    // Button input decrements nothing here, so only the Stick type lowers the
                    // count in this state.
                    case InputNeededType.Button:
                        break;
                    case InputNeededType.Stick:
                        // Mathf.Sign returns 1 for 0, so the magnitude check below is what filters
                        // out a resting stick.
                        float tmpDirection = Mathf.Sign(controller.inputHandler.data.horizontal);
                        float value = Mathf.Abs(controller.inputHandler.data.horizontal);

                        if (value >= 0.8f)
                        {
                            // Pushes must alternate: right counts, holding right does not, then
                            // left counts; a count of 4 needs right, left, right, left.
                            if (lastStickDirection == 0 || lastStickDirection != tmpDirection)
                            {
                                lastStickDirection = tmpDirection;
                                grabbedNeedInputParam.neededInputsCount--;
                                controller.Animator.SetTrigger("InputDone");
                            }

                        }
                        break;
                }
            }
            base.FixedUpdateState();
        }



        public override void Exit()
        {
            controller.EnableInputs = true;
            controller.FightP.canAnimationBeInterruptedByHit = true;

            EventManager.SendMessage(CustomMessage.PlayerTransform);

            if (UI_Input_Instantiated) {
                GameObject.Destroy(UI_Input_Instantiated);
                UI_Input_Instantiated = null;
            }
            base.Exit();
        }


        public override void ReceiveMessage(Enum enumValue, object value = null)
        {
            // The cast assumes every message sent to this state is a PlayerStateMachineMessage.
            PlayerStateMachineMessage message = (PlayerStateMachineMessage)enumValue;

            switch (message)
            {
                // Skips the liberation animation and crossfades straight to Idle.
                case PlayerStateMachineMessage.PlayerReleasedFromGrab:
                    EventManager.SendMessage(controller, CustomMessage.PlayerGrabbedNeededInputLiberation);
                    controller.EnableInputs = true;
                    controller.AnimatorCrossFade("Idle");
                    playerStatemachine.TransitionTo("NormalMovement");
                    break;
            }

            base.ReceiveMessage(enumValue, null);
        }

        public override bool TransitionOverride(string tag)
        {
            return base.TransitionOverride(tag);
        }

        public override void GetTransitionParam(object param)
        {
            base.GetTransitionParam(param);
            // Any other param type leaves the previously stored value in place.
            if (param is GrabbedNeedInputParam)
            {
                grabbedNeedInputParam = (GrabbedNeedInputParam)param;
            }
        }

        void CameraCheck() {

        }
    }
