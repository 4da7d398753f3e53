/*
 * Each frame, copies the enabled state of the from behaviour onto every behaviour in to, skipping
 * null entries. Nothing changes while from is null or destroyed.
 */
using UnityEngine;

public class CopyEnabledComponent : MonoBehaviour
{
    public Behaviour from;
    public Behaviour[] to;

    private bool fromEnabled;

    public void Update()
    {
        if (from)
        {
            if (from.enabled == false)
            {
                DisableAll();
            }
            else if (from.enabled)
            {
                EnableAll();
            }
        }
    }

    void DisableAll()
    {
        fromEnabled = false;
        for (int i = 0; i < to.Length; i++)
        {
            if (to[i])
                to[i].enabled = false;
        }
    }

    void EnableAll()
    {
        fromEnabled = true;
        for (int i = 0; i < to.Length; i++)
        {
            if (to[i])
                to[i].enabled = true;
        }
    }
}
