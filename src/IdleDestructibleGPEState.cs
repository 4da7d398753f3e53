/*
 * Resting state of the destructible object. On entry it sets every animation driver to the idle
 * speed and amplitude, and it moves to Hit or Touched when the matching message arrives.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class IdleDestructibleGPEState : DestructibleGPEState {

    public override void Enter() {
        for (int i = 0; i < destructibleGPE.Animates.Length; i++) {
            destructibleGPE.Animates[i].Speed = destructibleGPE.idleSpeed;
            destructibleGPE.Animates[i].Amplitude = destructibleGPE.idleAmplitude;
        }
        base.Enter();
    }

    public override void ReceiveMessage(Enum enumValue, object value = null) {
        base.ReceiveMessage(enumValue, value);
        // The base handler runs first in every case; only Hited and Touched cause a transition
        // from here.
        switch ((DestructibleGpeMessage)enumValue) {
            case DestructibleGpeMessage.Hited:
                DestructibleGPEStatemachine.TransitionTo("Hit", null, false);
                break;
            case DestructibleGpeMessage.Touched:
                DestructibleGPEStatemachine.TransitionTo("Touched", null, false);
                break;
        }
    }
}
