/*
 * Component that exposes its serialized FX name array as a new list through IFxReferences.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;

public class FxRef : MonoBehaviour, IFxReferences
{
    [FxName]
    public string[] allRef;

    public List<string> FxReferences
    {
        get
        {
            return allRef.ToList();
        }
    }
}
