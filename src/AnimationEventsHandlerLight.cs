/*
 * Relays animation events to a CustomBehavior to flip the character or spawn named effects. When
 * no CustomBehavior is assigned, one is looked up in the object's parents.
 */
using UnityEngine;

public class AnimationEventsHandlerLight : MonoBehaviour {
    public CustomBehavior  controller;


    public AnimationEventsHandlerLight() {
    }

    public void Awake() {
        if (this.controller == null) {
            this.controller = Magic.Helpers.MagicGameObject.GetComponentInParents<CustomBehavior>(base.transform);
        }
    }

    public void FlipCharacter() {
        if (this.controller) {
            this.controller.FlipCharacter(false);
        }
    }

    public void SpawnFX(string name) {
        FxSpawner.SpawnFx(name, this.controller, true);
    }
}
