/*
 * Holds an inspector-set list of CustomAnimator components and lets ICustomAnimatorReferences read
 * or replace it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CustomAnimatorReference : MonoBehaviour, ICustomAnimatorReferences
{
    /// <summary>
    /// Keeps data that was serialized under the name animators.
    /// </summary>
    [FormerlySerializedAs("animators")]
    public List<CustomAnimator> references;

    public List<CustomAnimator> AdditionnalCustomAnimatorRefs
    {
        get
        {
            return references;
        }

        set
        {
            references = value;
        }
    }
}
