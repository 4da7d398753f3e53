/*
 * Waits while the state is active for PlayerNetSpawner's respawn-to-respawn-path notification,
 * then sends `onShouldReset` 0.8 seconds later through GlobalGameplayManager.RunAfter. The handler
 * unsubscribes itself on its first call, so at most one reset is scheduled per state visit. OnExit
 * also removes the subscription.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Send event when all player are dead but it remains available players.")]
    public class CheckWhenShouldReset : FsmStateAction
    {
        public FsmEvent onShouldReset;

        public override void OnEnter()
        {
            PlayerNetSpawner.OnPlayerRespawnToRespawnPath += OnReset;
            base.OnEnter();
        }

        private void OnReset()
        {
            SingletonMagic<GlobalGameplayManager>.singleton.RunAfter(() =>
            {
                // The null check runs when the delayed call fires, not when it is scheduled.
                if (onShouldReset != null)
                    Fsm.Event(onShouldReset);
            }, 0.8f);

            PlayerNetSpawner.OnPlayerRespawnToRespawnPath -= OnReset;
        }

        public override void OnExit()
        {
            PlayerNetSpawner.OnPlayerRespawnToRespawnPath -= OnReset;
            base.OnExit();
        }
    }
}
