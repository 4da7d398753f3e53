// Stand-in for Master Audio's EventSounds and PlaylistController (DarkTonic.MasterAudio; the real one can't be had here): a receiver that plays its sound groups on its custom events, and the named music players.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>One sound an EventSounds plays on a custom event: a sound group, at or following the object.</summary>
    [Serializable]
    public partial class AudioEvent
    {
        public string soundType;
        public float volume = 1f;
        public bool followTransform = true;
    }

    /// <summary>The sounds an EventSounds plays for one custom event.</summary>
    [Serializable]
    public partial class AudioEventGroup
    {
        public string customSoundEvent;
        public List<AudioEvent> SoundEvents = new List<AudioEvent>();
    }

    /// <summary>
    /// Receives the custom events listed in userDefinedSounds while enabled, and plays their sound groups at its
    /// transform. The events it received are kept in receivedEvents.
    /// </summary>
    public partial class EventSounds : MonoBehaviour, ICustomEventReceiver
    {
        public List<AudioEventGroup> userDefinedSounds = new List<AudioEventGroup>();

        [NonSerialized]
        public readonly List<string> receivedEvents = new List<string>();

        private void OnEnable()
        {
            RegisterReceiver();
        }

        private void OnDisable()
        {
            UnregisterReceiver();
        }

        public void ReceiveEvent(string customEventName, Vector3 originPoint)
        {
            receivedEvents.Add(customEventName);
            foreach (AudioEventGroup g in userDefinedSounds)
            {
                if (g.customSoundEvent != customEventName)
                    continue;
                foreach (AudioEvent e in g.SoundEvents)
                {
                    if (e.followTransform)
                        MasterAudio.PlaySound3DFollowTransform(e.soundType, transform, e.volume);
                    else
                        MasterAudio.PlaySound3DAtTransform(e.soundType, transform, e.volume);
                }
            }
        }

        public bool SubscribesToEvent(string customEventName)
        {
            foreach (AudioEventGroup g in userDefinedSounds)
            {
                if (g.customSoundEvent == customEventName)
                    return true;
            }
            return false;
        }

        public void RegisterReceiver()
        {
            MasterAudio.AddCustomEventReceiver(this, transform);
        }

        public void UnregisterReceiver()
        {
            MasterAudio.RemoveCustomEventReceiver(this);
        }
    }

    /// <summary>One song of a playlist.</summary>
    [Serializable]
    public partial class MusicSetting
    {
        public string songName;
        public AudioClip clip;
        public float volume = 1f;
        public bool isLoop;
    }

    /// <summary>
    /// A named music player (named by its game object). It owns an AudioSource; the song playing is set by the host
    /// (HostPlaySong) since the playlists are scene data.
    /// </summary>
    public partial class PlaylistController : MonoBehaviour
    {
        static readonly List<PlaylistController> instances = new List<PlaylistController>();

        AudioSource activeAudio;
        MusicSetting currentSong;

        public static List<PlaylistController> Instances
        {
            get
            {
                instances.RemoveAll(p => p == null);
                return instances;
            }
        }

        public static PlaylistController InstanceByName(string playlistControllerName)
        {
            foreach (PlaylistController pc in Instances)
            {
                if (pc.ControllerName == playlistControllerName)
                    return pc;
            }
            Debug.LogError("Could not find Playlist Controller '" + playlistControllerName + "'.");
            return null;
        }

        public string ControllerName
        {
            get { return name; }
        }

        public AudioSource ActiveAudioSource
        {
            get { return activeAudio; }
        }

        public MusicSetting CurrentlyPlayingSound
        {
            get { return currentSong; }
        }

        public bool PlaylistIsPaused { get; private set; }

        private void Awake()
        {
            if (!instances.Contains(this))
                instances.Add(this);
            activeAudio = GetComponent<AudioSource>();
            if (activeAudio == null)
                activeAudio = gameObject.AddComponent<AudioSource>();
            activeAudio.playOnAwake = false;
        }

        private void OnDestroy()
        {
            instances.Remove(this);
        }

        /// <summary>Host/test API: starts a song on this controller's audio source.</summary>
        public void HostPlaySong(MusicSetting song)
        {
            currentSong = song;
            if (activeAudio == null)
                return;
            activeAudio.clip = song != null ? song.clip : null;
            activeAudio.loop = song != null && song.isLoop;
            activeAudio.volume = song != null ? song.volume : 1f;
            activeAudio.Play();
            if (PlaylistIsPaused)
                activeAudio.Pause();
        }

        public void PausePlaylist()
        {
            PlaylistIsPaused = true;
            if (activeAudio != null)
                activeAudio.Pause();
        }

        public void UnpausePlaylist()
        {
            PlaylistIsPaused = false;
            if (activeAudio != null && currentSong != null)
                activeAudio.UnPause();
        }

    }
}
