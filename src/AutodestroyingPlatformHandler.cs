/*
 * Starts the break-and-respawn cycle of every AutoDestroyingPlatform under this object. Outside
 * PvP each platform gets a seed from Unity's Random at once. In PvP modes the start waits for
 * PvpSystem's start event, and seeds are then drawn in child order from the PvP system's
 * onlineRandom.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

public class AutoDestroyingPlatformHandler : MonoBehaviour {

    private AutoDestroyingPlatform[] platformsList;


    private void Start()
    {
        platformsList = GetComponentsInChildren<AutoDestroyingPlatform>();
        if (SingletonMagic<GlobalGameplayManager>.singleton != null && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            PvpSystem.eventPvpStart += PvpInitAutoDestroyingPlatforms;
        }
        else
        {
            foreach (var p in platformsList)
            {
                p.InitDestroyablePlatform(UnityEngine.Random.Range(0,10000));
            }
        }

    }

    private void OnDisable()
    {
        // The event is static, so it is removed here so it does not call into a disabled handler;
        // removing a delegate that was never added does nothing.
        PvpSystem.eventPvpStart -= PvpInitAutoDestroyingPlatforms;
    }

    private void PvpInitAutoDestroyingPlatforms()
    {
        foreach (var p in platformsList)
        {
            p.InitDestroyablePlatform(SingletonNoEdit<PvpSystem>.singleton.onlineRandom.Next());
        }
    }
}
