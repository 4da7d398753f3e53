/*
 * Turns every Behaviour in the public array on or off in one call, and does nothing when the array
 * is null.
 */
using UnityEngine;

public class EnableOnAnimatorEvent : MonoBehaviour {
    public Behaviour[] componentToEnable;

    public void EnableComponents()
    {
        if (componentToEnable == null)
            return;

        for (int i = 0; i < componentToEnable.Length; i++)
        {
            // Unity's bool test is false for unassigned or destroyed slots, so those entries are
            // passed over.
            if (componentToEnable[i])
                componentToEnable[i].enabled = true;
        }
    }

    public void DisableComponents()
    {
        if (componentToEnable == null)
            return;

        for (int i = 0; i < componentToEnable.Length; i++)
        {
            if (componentToEnable[i])
                componentToEnable[i].enabled = false;
        }
    }
}
