/*
 * Turns fly mode on or off for a PlayerControllerCustom, given directly or found on a GameObject.
 * Activation sets CanEnterFlyMode to setCanEnterExitFlyMode, and deactivation sets it to the
 * opposite. In both cases, when flying is allowed, the maximum and remaining fly time are reset to
 * maximumTimeFlyMode; otherwise both become 0. Activation can also change the recharge rate and
 * move the state machine into FlyMode.
 */
using System;
using UnityEngine;
    	
	[AddComponentMenu("Activable/FlyModeActivable")]
	public class FlyModeActivable : ReferenceActivable {        

        [Space]
        public bool changeRechargeFlyModePerSecond;
        public float newRechargeFlyModePerSecond;

        public bool setCanEnterExitFlyMode = true;
        /// <summary>
        /// Copied to both the maximum and the remaining time whenever flying is allowed, so each
        /// such call refills the timer.
        /// </summary>
        [Tooltip("If value <= 0 , will be able to fly indefinitely")]
        public float maximumTimeFlyMode = 10;

        [Space]
        public bool setStateMachineToFlyMode = true;

        private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(Reference),
			typeof(PlayerControllerCustom)
		};    	

		public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

        public override void OnEnable()
        {
            activationCallbacks[typeof(GameObject)] =  (activated, reference) => FlyMode(activated, (reference as GameObject).GetComponent<PlayerControllerCustom>() );
            activationCallbacks[typeof(PlayerControllerCustom)] =  (activated, reference) => FlyMode(activated, (reference as PlayerControllerCustom)  );

            base.OnEnable();
        }

		public void FlyMode (bool activated, PlayerControllerCustom reference)
        {
			if (!reference) {
				return;
			}

            if (activated)
            {
                reference.CanEnterFlyMode = setCanEnterExitFlyMode;
                if (reference.CanEnterFlyMode)
                {
                    reference.MaxFlyModeTime = maximumTimeFlyMode;
                    reference.FlyModeRemainingTime = maximumTimeFlyMode;
                }
                else 
                {
                    reference.MaxFlyModeTime = 0;
                    reference.FlyModeRemainingTime = 0;
                }

                if (changeRechargeFlyModePerSecond)
                {
                    reference.rechargeFlyModePerSecond = newRechargeFlyModePerSecond;
                }

                // The state switch needs both this flag and the global AlwaysFlyMode rule to be
                // active.
                if (setStateMachineToFlyMode && GlobalGameplayManager.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) )
                {
                    reference.stateMachine.TransitionTo("FlyMode");
                }
            }
            
            else
            {
                // Deactivation inverts the flag. With the default true, activation grants flying
                // and deactivation removes it and zeroes both timers.
                reference.CanEnterFlyMode = !setCanEnterExitFlyMode;
                if (reference.CanEnterFlyMode)
                {
                    reference.MaxFlyModeTime = maximumTimeFlyMode;
                    reference.FlyModeRemainingTime = maximumTimeFlyMode;
                }
                else 
                {
                    reference.MaxFlyModeTime = 0;
                    reference.FlyModeRemainingTime = 0;
                }
            }


        }



    }
