/*
 * Each frame it waits until the destructible object reports it was initialized. It then restores a
 * fresh object (visible, counters refilled, collider and fading sprites on, physical parts reset
 * when physics is active) and moves to Idle.
 */
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class InitializeDestructibleGPEState : DestructibleGPEState {

    public override void Enter() {
        base.Enter();
    }

    public override void UpdateState() {
        if (destructibleGPE.WasInit) {
            this.destructibleGPE.visualRoot.gameObject.SetActive(true);
            this.destructibleGPE.isVisualVisible = true;
            if (destructibleGPE.IsPhysicActivated) {
                destructibleGPE.ResetPhysicalPart();
            }
            destructibleGPE.AnimationTime = 0;
            destructibleGPE.IsExplosible = true;
            // The counters are refilled from their configured limits on every reset, not only the
            // first one.
            destructibleGPE.HitCount = destructibleGPE.hitBeforeExplode;
            destructibleGPE.TouchCount = destructibleGPE.touchBeforeExplode;
            if (destructibleGPE.MainCollider) {
                destructibleGPE.MainCollider.enabled = true;
            }
            destructibleGPE.SetActiveFadeOutSpriteRendererObjects(true);

            DestructibleGPEStatemachine.TransitionTo("Idle", null, false);
        } else {
            base.UpdateState();
        }
    }
}
