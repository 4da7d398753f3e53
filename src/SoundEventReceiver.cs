using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Serialization;

// Script exécuté sur un prop pour envoyer des calls "Sound" de l'animator du player associé au prop
public class SoundEventReceiver : MonoBehaviour
{
    /// <summary>
    /// Main receiver spawned as a child; a null slot is skipped.
    /// </summary>
    public GameObject soundEventReceiverPrefab;

    public GameObject[] additionnalSoundEventReceiverPrefab;

    private Custom2DController controller;
    private List<GameObject> spawnedSoundEventReceiver;
    
    public void Start()
    {
        // The controller comes from a parent, so SoundAndExit does nothing if no parent carries
        // one.
        controller = GetComponentInParent<Custom2DController>();
        spawnedSoundEventReceiver = new List<GameObject>();
        SpawnEventSound(soundEventReceiverPrefab);
        
        foreach (var prefab in additionnalSoundEventReceiverPrefab)
        {
            SpawnEventSound(prefab);
        }
    }

    private void SpawnEventSound(GameObject prefab)
    {
        if (!prefab)
        { // This is necessary as Ylands can't handle a List having a null element
            return;
        }
        GameObject instance = Instantiate(prefab, this.transform);
        if (instance)
        {
            instance.transform.localPosition = Vector3.zero;
            spawnedSoundEventReceiver.Add(instance);
        }
    }

    //
    //  Play sound with name
    //
    public void Sound(string name)
    {
        // With spawned receivers the event fires on each of them; with none it falls back to this
        // object.
        if (spawnedSoundEventReceiver != null && spawnedSoundEventReceiver.Count > 0)
        {
            foreach (GameObject instance in spawnedSoundEventReceiver)
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(name, instance , "Event from SoundEventReceiver");
            }
            return;
        }
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(name, gameObject, "Event from SoundEventReceiver");
    }

    //
    // Massive work around tu play cancel animation when character is no longer touch the ground !
    //
    public void SoundAndExit(string name)
    {
        Sound(name);
        if (controller && controller.customAnimator)
        {
            // A handler is added on every call; CustomAnimator fires the handlers on the next
            // animation change and then drops them, so each call gives one exit sound.
            controller.customAnimator.OnAnimChange += () =>
            {
                // The exit event name is the sound name plus the global suffix.
                Sound(name + GlobalGameParam.singleton.onExitSoundSuffix);
            };
                
        }
    }

    public void FireSoundCustomEvent(string sound)
    {
        
        if (spawnedSoundEventReceiver != null && spawnedSoundEventReceiver.Count > 0)
        {
            foreach (GameObject instance in spawnedSoundEventReceiver)
            {
                // Uses the sound argument as the event name.
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(sound, instance , "Event from SoundEventReceiver");
            }
            return;
        }
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(sound, gameObject, "Event from SoundEventReceiver");
    }
}
