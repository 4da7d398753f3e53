/*
 * Keeps a list of target transforms that callers add and remove, and hands out copies with
 * destroyed entries pruned.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

public class TargetObjectsManager : SingletonNoEdit<TargetObjectsManager>
{
    List<Transform> targetObjects = new List<Transform>();

    public void Clear()
    {
        targetObjects.Clear();
    }

    public void AddTarget(Transform objectToAdd)
    {
        // Unity's bool conversion skips null and destroyed transforms.
        if (objectToAdd)
        {
            targetObjects.AddUniqueList(objectToAdd);
        }
    }

    public void RemoveTarget(Transform objectToAdd)
    {
        if (objectToAdd)
        {
            targetObjects.Remove(objectToAdd);
        }
    }

    public List<Transform> GetAllTargets()
    {
        for (int i = 0; i < targetObjects.Count; ++i)
        {
            // Destroyed transforms compare equal to null. Decrementing i rechecks the entry that
            // shifted into the removed slot.
            if (targetObjects[i] == null)
            {
                targetObjects.RemoveAt(i);
                --i;
            }
        }

        // Returns a copy, so callers cannot change the stored list.
        return new List<Transform>(targetObjects);
    }
}
