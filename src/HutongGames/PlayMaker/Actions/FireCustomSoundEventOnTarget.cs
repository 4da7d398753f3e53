/*
 * Runs as a PlayMaker action that sends a list of MasterAudio custom event names, either at once
 * or after a delay scheduled through the gameplay manager. EffectiveSend fires every name once for
 * each custom event receiver found on the target and its children. It can also fire every name
 * globally on MasterAudio. The action finishes as soon as it is entered, so a delayed send happens
 * after the state may already have moved on.
 */
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Sound")]
    [Tooltip("Fires a custom event to MasterAudio so a sound can be played.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class FireCustomSoundEventOnTarget : FsmStateAction
    {
        public FsmOwnerDefault target;
        public bool sendOnMasterAudio;
        public float delay = 0f;
        /// <summary>
        /// Event names sent in array order; an empty array sends nothing but still counts as a
        /// successful send.
        /// </summary>
        public string[] sounds = new string[0];

        public override void OnEnter()
        {
            if (delay > 0f)
            {
                // The send is handed to the gameplay manager's RunAfter, so the manager singleton
                // must exist whenever delay is positive.
                global::SingletonMagic<GlobalGameplayManager>.singleton.RunAfter(EffectiveSend, delay);
            }
            else
            {
                EffectiveSend();
            }
            Finish();
        }

        void EffectiveSend()
        {
            try
            {
                if (sounds != null)
                {
                    // The target is resolved only when the send runs, so with a delay it reflects
                    // the object at send time, not at entry.
                    GameObject targetObject = base.Fsm.GetOwnerDefaultTarget(target);
                    if (targetObject != null)
                    {
                        // Each receiver component gets every sound. For example, 2 receivers and 3
                        // names give 6 FireCustomEvent calls.
                        ICustomEventReceiver[] receivers = targetObject.GetComponentsInChildren<ICustomEventReceiver>();
                        for (int k = 0; k < receivers.Length; k++)
                        {
                            ICustomEventReceiver receiver = receivers[k];
                            if (receiver != null)
                            {
                                foreach (string sound in sounds)
                                {
                                    MasterAudio.FireCustomEvent(sound, receiver, "Fired by FireCustomSoundEvent in ", Fsm.GameObject);
                                }
                            }
                        }
                    }
                    // The global send does not depend on the target, so it still happens when the
                    // target resolves to null.
                    if (sendOnMasterAudio)
                    {
                        foreach (string sound in sounds)
                        {
                            MasterAudio.FireCustomEventOnMasterAudio(sound);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged; the remaining sends for that call are
                // skipped.
                MagicDebug.DebugLogError(exception.Message);
            }
        }
    }
}
