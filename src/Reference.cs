/*
 * Base for components that expose a set of objects and raise AddEvent through OnAdd when one is
 * added.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class Reference : MonoBehaviour
{
    public event Action<UnityEngine.Object> AddEvent;

    public void OnAdd(UnityEngine.Object added)
    {
        if (AddEvent != null) AddEvent(added);
    }

    public abstract IEnumerable<UnityEngine.Object> References { get; }
}
