/*
 * Runs Activable lists at fixed points of an Animator state's life: on entering the state, on
 * leaving it, and once per item while the layer is in a transition past the state's midpoint.
 * OnStateEnter allocates and clears the done-flags that OnStateUpdate reads, so it must run before
 * any update of the same state. Entering the state again resets the flags, so the transition items
 * can fire again on each visit.
 */
using UnityEngine;

public class ActivateDuringAnimation : StateMachineBehaviour
{
    public AnimationEventHandlerType type;
    public Activable[] OnEnterToActivate;
    public Activable[] OnEnterToDesactivate;
    public Activable[] OnTransitionInToActivate;
    public Activable[] OnTransitionInToDesactivate;
    public Activable[] OnTransitionToActivate;
    public Activable[] OnTransitionToDesactivate;
    public Activable[] OnExitToActivate;
    public Activable[] OnExitToDesactivate;

    /// <summary>
    /// One flag per item of the matching transition list, at the same index, marking that the item
    /// has already run during the current visit to the state.
    /// </summary>
    private bool[] OnTransitionActivateDone;
    private bool[] OnTransitionDesactivateDone;
    private bool[] OnTransitionActivateInDone;
    private bool[] OnTransitionDesactivateInDone;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Each flag array is rebuilt to the current length of its list, so it matches even if the
        // list was resized in the inspector. Every list must be non-null, or Length throws here.
        OnTransitionActivateDone = new bool[OnTransitionToActivate.Length];
        for (int i = 0; i < OnTransitionToActivate.Length; i++)
        {
            OnTransitionActivateDone[i] = false;
        }
        OnTransitionDesactivateDone = new bool[OnTransitionToDesactivate.Length];
        for (int i = 0; i < OnTransitionToDesactivate.Length; i++)
        {
            OnTransitionDesactivateDone[i] = false;
        }

        OnTransitionActivateInDone = new bool[OnTransitionInToActivate.Length];
        for (int i = 0; i < OnTransitionInToActivate.Length; i++)
        {
            OnTransitionActivateInDone[i] = false;
        }
        OnTransitionDesactivateInDone = new bool[OnTransitionInToDesactivate.Length];
        for (int i = 0; i < OnTransitionInToDesactivate.Length; i++)
        {
            OnTransitionDesactivateInDone[i] = false;
        }

        // Activations run before deactivations, so an Activable in both enter lists ends up
        // deactivated.
        foreach (Activable activable in OnEnterToActivate)
        {
            activable.Activate();
        }
        foreach (Activable activable in OnEnterToDesactivate)
        {
            activable.Deactivate();
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Every entry whose flag is not yet set runs its own item, so each item of the list is run
        // once on the first matching frame.
        for (int i = 0; i < OnTransitionActivateDone.Length; i++)
        {
            // normalizedTime counts whole loops, so once it passes 0.5 it stays above it. For
            // example, at 0.6 during a transition every pending item fires on that frame. The
            // index runs over the flag array, so it relies on the flags and the list having the
            // same length.
            if (!OnTransitionActivateDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
            {
                OnTransitionActivateDone[i] = true;
                OnTransitionToActivate[i].Activate();
            }
        }
        for (int i = 0; i < OnTransitionDesactivateDone.Length; i++)
        {
            if (!OnTransitionDesactivateDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
            {
                OnTransitionDesactivateDone[i] = true;
                OnTransitionToDesactivate[i].Deactivate();
            }
        }

        // The In lists use exactly the same condition as the lists above, so on a matching frame
        // all four lists fire together.
        for (int i = 0; i < OnTransitionActivateInDone.Length; i++)
        {
            if (!OnTransitionActivateInDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
            {
                OnTransitionActivateInDone[i] = true;
                OnTransitionInToActivate[i].Activate();
            }
        }
        for (int i = 0; i < OnTransitionDesactivateInDone.Length; i++)
        {
            if (!OnTransitionDesactivateInDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
            {
                OnTransitionDesactivateInDone[i] = true;
                OnTransitionInToDesactivate[i].Deactivate();
            }
        }

    }
    /// <summary>
    /// Same ordering as on enter: activations first, then deactivations.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (Activable activable in OnExitToActivate)
        {
            activable.Activate();
        }
        foreach (Activable activable in OnExitToDesactivate)
        {
            activable.Deactivate();
        }
    }
}
