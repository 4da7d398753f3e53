/*
 * Keeps one static list of Grabbable objects, added through MagicGameObject.AddUniqueList and
 * pruned every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic;
using Magic.Helpers;

public class GrabbableManager : SingletonNoEdit<GrabbableManager>
{
    public static List<Grabbable> allGrabable = new List<Grabbable>();

    private void Update()
    {
        for (int i = 0; i < allGrabable.Count; i++)
        {
            // Drops entries that are destroyed or inactive in the hierarchy. i steps back so the
            // element shifted into slot i is still checked.
            if (allGrabable[i] == null || allGrabable[i].gameObject == null || !allGrabable[i].gameObject.activeInHierarchy)
            {
                allGrabable.RemoveAt(i);
                i--;
            }
        }
    }

    public void AddGrabbable(Grabbable Grabbable)
    {
        if (Grabbable)
        {
            MagicGameObject.AddUniqueList(allGrabable, Grabbable);
        }
    }

    public void RemoveGrabbable(Grabbable Grabbable)
    {
        if (Grabbable)
        {
            allGrabable.Remove(Grabbable);
        }
    }
}
