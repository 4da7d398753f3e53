/*
 * Base component whose Load hooks are empty; only the parameterless Load can be overridden.
 */
using UnityEngine;
using System;
using Magic.Helpers;
using Magic.Tools;

[Serializable]
public class Savable : MonoBehaviour
{
    public virtual void Load()
    {
    }

    public void Load(CheckPoint.LoadAction onLoad)
    {
    }
}
