/*
 * Waits for a custom event, then after delay seconds activates one list of Activables and
 * deactivates another. The listener is registered only while the component is enabled.
 */
using UnityEngine;
using Magic.Helpers;

public class ActivateOnReceiveEvent : MonoBehaviour
{
    public CustomMessage eventToWait;
    public Activable[] toActivate;
    public Activable[] toDeactivate;

    public float delay = 1f;
    public bool onlyOnce = true;

    // Use this for initialization
    void OnEnable()
    {
        EventManager.AddListener(eventToWait, ActivateAllDelay);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(eventToWait, ActivateAllDelay);
    }

    /// <summary>
    /// With onlyOnce the listener removes itself on the first event, but enabling the component
    /// again registers it anew.
    /// </summary>
    void ActivateAllDelay(object obj)
    {
        if (onlyOnce)
        {
            EventManager.RemoveListener(eventToWait, ActivateAllDelay);
        }
        // Invoke runs on scaled game time, so a time scale of zero holds the switch back.
        Invoke("ActivateAll", delay);
    }

    void ActivateAll()
    {
        // Null arrays and destroyed or empty entries are skipped, and activation runs before
        // deactivation.
        if (toActivate != null)
        {
            foreach (Activable acti in toActivate)
            {
                if (acti)
                {
                    acti.Activate();
                }
            }
        }
        if (toDeactivate != null)
        {
            foreach (Activable desactiv in toDeactivate)
            {
                if (desactiv)
                {
                    desactiv.Deactivate();
                }
            }
        }
    }

}
