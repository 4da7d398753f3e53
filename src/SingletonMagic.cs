/*
 * Gives each subclass T its own static slot, since a static field in a generic class exists once
 * per closed type. Every Awake overwrites the slot, so the last to wake wins and none is
 * destroyed. FindInstanceInScene fills the slot from the scene and reruns that object's Awake,
 * logging an error only in play mode.
 */
using Magic.Helpers;
using UnityEngine;

[ExecuteInEditMode]
public abstract class SingletonMagic<T> : MonoBehaviour where T: SingletonMagic<T>
{
    protected static T _instance;
    public static T singleton
    {
        get
        {
            return _instance;
        }
    }

    public virtual void Awake()
    {
        _instance = this as T;
    }

    public static void FindInstanceInScene()
    {
        _instance = FindObjectOfType(typeof(T)) as T;
        if (_instance != null)
        {
            _instance.Awake();
        }else if (Application.isPlaying)
        {
            MagicDebug.DebugLogError("singleton >  " + typeof(T) + " : NOT FOUND, in scenes.");
        }

    }
}
