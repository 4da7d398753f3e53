/*
 * Each time the object is enabled, turns every listed Behaviour on. It then schedules DisableAll
 * with RunAfter using the after delay.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class DisableBehaviourAfter : MonoBehaviour
{
    public Behaviour[] toDisable;
    public float after = 0.1f;

    public void OnEnable()
    {
        EnableAll();
        this.RunAfter(() => DisableAll(), after);
    }

    public void EnableAll()
    {
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].enabled = true;
        }
    }

    public void DisableAll()
    {
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].enabled = false;
        }
    }
}
