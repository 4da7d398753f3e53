/*
 * Disables listed components and deactivates listed GameObjects when Unity reports the renderer
 * invisible, and restores them when it becomes visible again.
 */
using UnityEngine;

public class DisableWhenOffCamera : MonoBehaviour
{
    public Behaviour[] compToDisable;
    public GameObject[] goToDisable;

    public bool onlyOnStart = true;
    bool alreadyMadeInvisible;
    bool isInvisible;

    void OnBecameVisible()
    {
        // The restore runs only if this script disabled the objects, so a first OnBecameVisible
        // does not force them on.
        if (isInvisible)
        {
            foreach (Behaviour comp in compToDisable)
            {
                if (comp)
                    comp.enabled = true;
            }
            foreach (GameObject go in goToDisable)
            {
                if (go)
                    go.SetActive(true);
            }

            isInvisible = false;
        }
    }
    void OnBecameInvisible()
    {
        // With onlyOnStart set, only the first invisibility event disables anything. Later events
        // are ignored, while becoming visible still restores the objects.
        if (!onlyOnStart || !alreadyMadeInvisible)
        {
            alreadyMadeInvisible = true;
            foreach (Behaviour comp in compToDisable)
            {
                if (comp)
                    comp.enabled = false;
            }
            foreach (GameObject go in goToDisable)
            {
                if (go)
                    go.SetActive(false);
            }

            isInvisible = true;
        }
    }
}
