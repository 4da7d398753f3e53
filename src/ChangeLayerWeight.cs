/*
 * Animator state behaviour that blends one animator layer's weight to a set value over a duration.
 * The blend can start on state entry, during the outgoing transition, or on state exit, as the
 * flags choose. The coroutine runs on the AnimationEventsHandler fetched from the animator's
 * object.
 */
using UnityEngine;
using Magic.Helpers;

public class ChangeLayerWeight : StateMachineBehaviour {
    public bool              applyOnTransitionOut;
    public bool              applyOnStart;
    public bool              applyOnExit = true;
    public int               layer;
    public float             value;
    public float             changingWeightDuration = 1f;
    private AnimationEventsHandler animEH;
    private bool             done;


    public ChangeLayerWeight()
        : base() {
            }

    public override void OnStateEnter(UnityEngine.Animator animator,UnityEngine.AnimatorStateInfo stateInfo, int layerIndex) {
        // Resets the one-shot guard so the transition-out blend can fire again on each entry.
        this.done = false;
        this.animEH = animator.GetComponent<AnimationEventsHandler>();
        if (this.applyOnStart) {
            this.animEH.StartCoroutine(MagicAnimation.ChangeLayerWeight(animator, this.layer, this.value, this.changingWeightDuration));
        }
    }

    public override void OnStateUpdate(UnityEngine.Animator animator,UnityEngine.AnimatorStateInfo stateInfo, int layerIndex) {
        // Fires once per entry, only while the layer is transitioning and the state is past a
        // quarter of its normalized time.
        if (!this.done && this.applyOnTransitionOut && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.25f) {
            this.done = true;
            this.animEH = animator.GetComponent<AnimationEventsHandler>();
            this.animEH.StartCoroutine(MagicAnimation.ChangeLayerWeight(animator, this.layer, this.value, this.changingWeightDuration));
        }
    }

    public override void OnStateExit(UnityEngine.Animator animator,UnityEngine.AnimatorStateInfo stateInfo, int layerIndex) {
        if (this.applyOnExit) {
            this.animEH.StartCoroutine(MagicAnimation.ChangeLayerWeight(animator, this.layer, this.value, this.changingWeightDuration));
        }
    }
}
