/*
 * Spawns sound receiver prefabs as children and forwards each named sound to every spawned
 * instance as a MasterAudio custom event. If nothing was spawned, the event goes to this object
 * instead. Awake calls Init and then EnableOneRandom, which leaves only one of the random
 * instances active. Init does its work once, guarded by initDone, so other code may call it
 * earlier without causing a second spawn.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Serialization;

// Script exécuté sur un prop pour envoyer des calls "Sound" de l'animator du player associé au prop
public class SoundEventReceiverV2 : MonoBehaviour
{
    /// <summary>
    /// Each non-null entry is instantiated once by Init and receives every event.
    /// </summary>
    public GameObject[] soundEventReceiverPrefabs;

    /// <summary>
    /// These are spawned as well and added to both lists, but only one of them stays active.
    /// </summary>
    public GameObject[] additionnalRandomAudioGo;
    
    /// <summary>
    /// Holds every spawned instance, including the random ones, and each of them is sent every
    /// event.
    /// </summary>
    [SerializeField]
    public List<GameObject> spawnedSoundEventReceivers;
    [SerializeField]
    public List<GameObject> spawnedRandomEventReceivers;
    [SerializeField]
    public Custom2DController controller;

    /// <summary>
    /// Init does nothing while this is true. Because it is serialized, its value is saved with the
    /// object.
    /// </summary>
    [SerializeField] 
    public bool initDone;

    public void Awake()
    {
        // Init must run first, because it fills the list that EnableOneRandom picks from.
        Init();
        EnableOneRandom();
    }

    public void Init()
    {
        if (!initDone)
        {
            initDone = true;
            controller = GetComponentInParent<Custom2DController>();
            spawnedSoundEventReceivers = new List<GameObject>();
            spawnedRandomEventReceivers = new List<GameObject>();
            // Null entries are skipped so the lists hold no null elements.
            for (int i = 0; i < soundEventReceiverPrefabs.Length; i++)
            {
                if (soundEventReceiverPrefabs[i])
                {
                    SpawnEventSound(soundEventReceiverPrefabs[i], false);
                }
            }

            if (additionnalRandomAudioGo != null && additionnalRandomAudioGo.Length > 0)
            {
                for (int i = 0; i < additionnalRandomAudioGo.Length; i++)
                {
                    if (additionnalRandomAudioGo[i])
                    {
                        SpawnEventSound(additionnalRandomAudioGo[i],true);
                    }
                }
            }
        }
    }

    private void EnableOneRandom()
    {
        // The int overload of Random.Range excludes its upper bound, so with 3 receivers the index
        // is 0, 1 or 2. With none, it is 0, and the Count check below handles that case.
        int index = Random.Range(0, spawnedRandomEventReceivers.Count);
        for (int i = 0; i < spawnedRandomEventReceivers.Count; i++)
        {
            if (spawnedRandomEventReceivers[i])
            {
                // Every receiver is deactivated first, so at most one is active afterwards.
                spawnedRandomEventReceivers[i].SetActive(false);
            }
        }

        if (spawnedRandomEventReceivers.Count > 0 && spawnedRandomEventReceivers[index])
        {
            spawnedRandomEventReceivers[index].SetActive(true);
        }
    }

    private void SpawnEventSound(GameObject prefab, bool random)
    {
        if (!prefab)
        { // This is necessary as Ylands can't handle a List having a null element
            return;
        }

        GameObject instance = Instantiate(prefab, this.transform);
        if (instance)
        {
            // Zeroing the local position makes the instance sit exactly on this object.
            instance.transform.localPosition = Vector3.zero;
            spawnedSoundEventReceivers.Add(instance);
            if (random)
            {
                spawnedRandomEventReceivers.Add(instance);
            }
        }
    }

    //
    //  Play sound with name
    //
    public void Sound(string name)
    {
        // If no instance was spawned, the event falls back to this object.
        if (spawnedSoundEventReceivers != null && spawnedSoundEventReceivers.Count > 0)
        {
            for (int i = 0; i < spawnedSoundEventReceivers.Count; i++)
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(name, spawnedSoundEventReceivers[i],
                    "Event from SoundEventReceiver");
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
        // Without a controller or an animator, only the first sound plays.
        if (controller && controller.customAnimator)
        {
            // Each call adds a handler, which CustomAnimator drops after the next animation change.
            controller.customAnimator.OnAnimChange += () =>
            {
                // Plays the sound name followed by the global exit suffix once the animation
                // changes.
                Sound(name + GlobalGameParam.singleton.onExitSoundSuffix);
            };
                
        }
    }


    public void FireSoundCustomEvent(string sound)
    {
        
        if (spawnedSoundEventReceivers != null && spawnedSoundEventReceivers.Count > 0)
        {
            foreach (GameObject instance in spawnedSoundEventReceivers)
            {
                // Uses the sound argument as the event name.
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(sound, instance , "Event from SoundEventReceiver");
            }
            return;
        }
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(sound, gameObject, "Event from SoundEventReceiver ");
    }
}
