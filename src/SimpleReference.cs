/*
 * Holds a hand-managed set of objects; AddReference raises the add event only for objects not
 * already present, so listeners see each object once.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleReference : Reference
{
    protected readonly HashSet<UnityEngine.Object> references = new HashSet<UnityEngine.Object>();

    public override IEnumerable<UnityEngine.Object> References
    {
        get
        {
            return references;
        }
    }

    #region Methods
    public void AddReference(UnityEngine.Object reference)
    {
        if (references.Add(reference))
            OnAdd(reference);
    }

    public void RemoveReference(UnityEngine.Object reference)
    {
        // Removing an object raises no event.
        references.Remove(reference);
    }

    public void ClearReferences()
    {
        references.Clear();
    }
    #endregion
}
