/*
 * Lazily creates a persistent manager object that owns the platform loader and hands it out
 * through Current. Every read of Current first runs Init. In play mode, Init creates the object
 * once, adds the loader, and calls its Init and then its OnEnable.
 */
using System;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Networking;

//param base of life for Managers
public class PlatformManager : SingletonNoEdit<PlatformManager>
{
    private PlatformLoaderBase loader;
    private static bool initDone = false;

    public static PlatformLoaderBase Current
    {
        get
        {
            Init();
            return singleton.loader;
        }
    }

    public static void Init()
    {
        if (!Application.isPlaying)
            return; // do not init in edit mode, nor prefab mode ie android editor

        if (!initDone)
        {
            // Set before the object is built, so a nested Init call during loader setup returns at
            // once instead of creating a second manager.
            initDone = true;
            GameObject platformManagerObj = new GameObject("PlatformManager");
            platformManagerObj.AddComponent<PlatformManager>();
            DontDestroyOnLoad(platformManagerObj);

            singleton.PickLoader();
            singleton.loader.Init();
            singleton.loader.OnEnable();
            MagicDebug.DebugLog($"#######Game start######{Environment.NewLine}## {singleton.loader.PlayerNickname} ##{Environment.NewLine}########################");
        }
    }

    private void PickLoader()
    {
        
        // Always picks the PC loader, added to the manager's own object so it shares that object's
        // lifetime.
        loader = gameObject.AddComponent<LoaderPc>();
    }

    public void OnDisable()
    {
        // Forwards the disable to the loader, which tears down its platform client.
        Init();
        if (this.loader != null)
            this.loader.OnDisable();
    }
}
