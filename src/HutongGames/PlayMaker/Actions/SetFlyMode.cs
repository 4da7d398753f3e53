/*
 * Sets whether the player component on the target can enter fly mode and how long it may fly. It
 * can also change the recharge rate and move the state machine into FlyMode. It only acts while
 * the AlwaysFlyMode special rule is active; otherwise, or when the target is missing, it finishes
 * without changes. The inverse flag negates the allowed flag and leaves the recharge rate and the
 * state machine alone.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [Tooltip("Change state of player to fly and/or change flymode values")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetFlyMode : FsmStateAction
    {
        public FsmGameObject target;

        public FsmBool changeRechargeFlyModePerSecond;
        public FsmFloat newRechargeFlyModePerSecond;
        public FsmBool setCanEnterExitFlyMode = true;
        [Tooltip("If value <= 0 , will be able to fly indefinitely")]
        public FsmFloat maximumTimeFlyMode = 10f;

        public FsmBool setStateMachineToFlyMode = true;


        [Tooltip("If set to true, will apply reversed values")]
        public FsmBool inverse = false;

        public override void OnEnter()
        {
            // The target and the rule are checked first. A target without a PlayerControllerCustom
            // also ends with no changes.
            if(target == null || target.Value == null || !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
            {
                Finish();
                return;
            }
            PlayerControllerCustom player = target.Value.GetComponent<PlayerControllerCustom>();
            if(player)
            {
                if (!inverse.Value)
                {
                    player.CanEnterFlyMode = setCanEnterExitFlyMode.Value;
                    // Both the maximum and the remaining time are set, so enabling fly mode also
                    // refills it, and disabling sets both to 0.
                    if (player.CanEnterFlyMode)
                    {
                        player.MaxFlyModeTime = maximumTimeFlyMode.Value;
                        player.FlyModeRemainingTime = maximumTimeFlyMode.Value;
                    }
                    else
                    {
                        player.MaxFlyModeTime = 0f;
                        player.FlyModeRemainingTime = 0f;
                    }


                        
                    if (changeRechargeFlyModePerSecond.Value)
                    {
                        player.rechargeFlyModePerSecond = newRechargeFlyModePerSecond.Value;
                    }
                    if(setStateMachineToFlyMode.Value)
                    {
                        player.stateMachine.TransitionTo("FlyMode");

                    }
                }
                else
                {
                    // Inverse negates setCanEnterExitFlyMode: for example, true gives
                    // CanEnterFlyMode false and zero time. The recharge and FlyMode transition
                    // options are not used in this branch.
                    player.CanEnterFlyMode = !setCanEnterExitFlyMode.Value;
                    if (player.CanEnterFlyMode)
                    {
                        player.MaxFlyModeTime = maximumTimeFlyMode.Value;
                        player.FlyModeRemainingTime = maximumTimeFlyMode.Value;

                    }
                    else
                    {
                        player.MaxFlyModeTime = 0f;
                        player.FlyModeRemainingTime = 0f;
                    }

                }
            }

            Finish();
        }
    }
}
