/*
 * Lets animation events switch child Activables by alias. The list is gathered on each enable, and
 * the first one whose Alias matches is used.
 */
using UnityEngine;
using System.Linq;

public class ActivateOnAnimatorEvent : MonoBehaviour
{
    private Activable[] allActivables;

    // Use this for initialization
    void OnEnable()
    {
        allActivables = GetComponentsInChildren<Activable>();
    }

    public void ActivateFromAnimation(string alias)
    {
        // No match gives null, which the check below skips.
        Activable active = allActivables.Where(act => act.Alias == alias).FirstOrDefault();
        if (active)
        {
            active.Activate();
        }
    }

    void DesactivateFromAnimation(string alias)
    {
        Activable active = allActivables.Where(act => act.Alias == alias).FirstOrDefault();
        if (active)
        {
            active.Deactivate();
        }
    }
}
