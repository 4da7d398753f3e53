// Stand-in for Master Audio's MasterAudio (DarkTonic.MasterAudio; sound library; the real one can't be had here): sound groups with their playing variations, custom events and their receivers, global pause. No sound is output; plays and fired events are logged for tests.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public partial class MasterAudio : MonoBehaviour
    {
        /// <summary>One request to play a sound group, as logged for tests.</summary>
        public sealed class PlayedSound
        {
            public string soundGroupName;
            public string variationName;
            public bool soundPlayed;
            public float volumePercentage;
            public float? pitch;
            public float delaySoundTime;
            public Transform sourceTrans;
            public Vector3 position;
            public bool followsTransform;
            public int frame;

            public override string ToString()
            {
                return soundGroupName + (soundPlayed ? " (played " + variationName + ")" : " (not played)");
            }
        }

        /// <summary>One custom event fired, as logged for tests.</summary>
        public sealed class FiredEvent
        {
            public string customEventName;
            public Transform originObject;
            public Vector3 originPoint;
            public ICustomEventReceiver targetReceiver;
            public GameObject targetObject;
            public string debugInfo;
            public int receiverCount;
            public int frame;

            public override string ToString()
            {
                return customEventName + " -> " + receiverCount + " receiver(s)";
            }
        }

        sealed class ReceiverEntry
        {
            public ICustomEventReceiver receiver;
            public Transform transform;
        }

        static MasterAudio instance;
        static readonly Dictionary<string, MasterAudioGroup> groups = new Dictionary<string, MasterAudioGroup>();
        static readonly Dictionary<string, CustomEvent> customEvents = new Dictionary<string, CustomEvent>();
        static readonly List<ReceiverEntry> receivers = new List<ReceiverEntry>();
        static bool everythingPaused;
        static double lastTime = -1;

        /// <summary>Every request to play a sound group, in order (host/test API).</summary>
        public static readonly List<PlayedSound> HostPlayedSounds = new List<PlayedSound>();

        /// <summary>Every custom event fired, in order (host/test API).</summary>
        public static readonly List<FiredEvent> HostFiredEvents = new List<FiredEvent>();

        static MasterAudio()
        {
            EngineHost.FrameUpdate += OnFrameUpdate;
            EngineHost.ResetHooks += HostReset;
        }

        /// <summary>The Master Audio object of the scene, or null while none is loaded.</summary>
        public static MasterAudio InstanceOnlyGet
        {
            get { return instance; }
        }

        public static bool IsEverythingPaused
        {
            get { return everythingPaused; }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
                return;
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        // ---------------- host / test API ----------------

        /// <summary>Host/test API: empties the logs of played sounds and fired events.</summary>
        public static void HostClearLog()
        {
            HostPlayedSounds.Clear();
            HostFiredEvents.Clear();
        }

        /// <summary>Host/test API: back to the start state (no groups, events or receivers; logs emptied).</summary>
        public static void HostReset()
        {
            groups.Clear();
            customEvents.Clear();
            receivers.Clear();
            PlaylistController.Instances.Clear();
            everythingPaused = false;
            instance = null;
            lastTime = -1;
            HostClearLog();
        }

        // ---------------- sound groups ----------------

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            MasterAudioGroup group;
            if (sType != null && groups.TryGetValue(sType, out group))
                return group;
            if (logIfMissing)
                Debug.LogError("MasterAudio: could not grab Sound Group '" + sType + "' because it does not exist!");
            return null;
        }

        static PlaySoundResult Play(string sType, float volumePercentage, float? pitch, float delaySoundTime, Transform sourceTrans, Vector3 position, bool follow)
        {
            PlayedSound log = new PlayedSound
            {
                soundGroupName = sType,
                volumePercentage = volumePercentage,
                pitch = pitch,
                delaySoundTime = delaySoundTime,
                sourceTrans = sourceTrans,
                position = position,
                followsTransform = follow,
                frame = Time.frameCount
            };
            HostPlayedSounds.Add(log);
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null)
            {
                Debug.LogWarning("MasterAudio: could not find Sound Group '" + sType + "' to play.");
                return null;
            }
            // The variation is always the first one in list order that is not playing, so a
            // group's variations play in a fixed order; real Master Audio picks among the free
            // variations by the group's variation mode, which is random by default.
            SoundGroupVariation variation = group.NextFreeVariation();
            if (variation == null)
                return null; // every variation is busy
            variation.Play(volumePercentage, pitch, delaySoundTime, sourceTrans, position, follow);
            log.soundPlayed = true;
            log.variationName = variation.name;
            return new PlaySoundResult(variation, delaySoundTime <= 0f);
        }

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f,
            float? pitch = null, float delaySoundTime = 0f)
        {
            return Play(sType, volumePercentage, pitch, delaySoundTime, sourceTrans, sourceTrans != null ? sourceTrans.position : Vector3.zero, true);
        }

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f,
            float? pitch = null, float delaySoundTime = 0f)
        {
            return Play(sType, volumePercentage, pitch, delaySoundTime, sourceTrans, sourceTrans != null ? sourceTrans.position : Vector3.zero, false);
        }

        /// <summary>Stops the variations of a group that play at or follow the transform.</summary>
        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null)
                return;
            foreach (SoundGroupVariation v in group.groupVariations)
            {
                if (v.IsPlaying && v.ObjectToFollow == sourceTrans)
                    v.Stop();
            }
        }

        /// <summary>Fades out (then stops) the variations of a group that play at or follow the transform.</summary>
        public static void FadeOutSoundGroupOfTransform(Transform sourceTrans, string sType, float fadeTime)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null)
                return;
            foreach (SoundGroupVariation v in group.groupVariations)
            {
                if (v.IsPlaying && v.ObjectToFollow == sourceTrans)
                    v.FadeOutNow(fadeTime);
            }
        }

        /// <summary>Pauses every playing variation and every playlist.</summary>
        public static void PauseEverything()
        {
            everythingPaused = true;
            foreach (MasterAudioGroup g in groups.Values)
            {
                foreach (SoundGroupVariation v in g.groupVariations)
                    v.Pause();
            }
            foreach (PlaylistController pc in PlaylistController.Instances)
                pc.PausePlaylist();
        }

        public static void UnpauseEverything()
        {
            everythingPaused = false;
            foreach (MasterAudioGroup g in groups.Values)
            {
                foreach (SoundGroupVariation v in g.groupVariations)
                    v.Unpause();
            }
            foreach (PlaylistController pc in PlaylistController.Instances)
                pc.UnpausePlaylist();
        }

        static void OnFrameUpdate()
        {
            double now = Time.unscaledTimeAsDouble;
            float delta = lastTime < 0 ? 0f : (float)(now - lastTime);
            lastTime = now;
            if (delta <= 0f)
                return;
            foreach (MasterAudioGroup g in groups.Values)
            {
                foreach (SoundGroupVariation v in g.groupVariations)
                    v.Advance(delta);
            }
        }

        // ---------------- custom events ----------------

        public static bool CustomEventExists(string customEventName)
        {
            return customEventName != null && customEvents.ContainsKey(customEventName);
        }

        /// <summary>Registers a receiver: it gets every fired custom event that it subscribes to.</summary>
        public static void AddCustomEventReceiver(ICustomEventReceiver receiver, Transform receiverTrans)
        {
            if (receiver == null)
                return;
            foreach (ReceiverEntry e in receivers)
            {
                if (e.receiver == receiver)
                    return;
            }
            receivers.Add(new ReceiverEntry { receiver = receiver, transform = receiverTrans });
        }

        public static void RemoveCustomEventReceiver(ICustomEventReceiver receiver)
        {
            receivers.RemoveAll(e => e.receiver == receiver);
        }

        static bool IsGone(ICustomEventReceiver receiver)
        {
            UnityEngine.Object o = receiver as UnityEngine.Object;
            return receiver == null || (o is object && o == null);
        }

        static FiredEvent Log(string customEventName, Transform originObject, Vector3 originPoint, ICustomEventReceiver target, string debugInfo)
        {
            FiredEvent log = new FiredEvent
            {
                customEventName = customEventName,
                originObject = originObject,
                originPoint = originPoint,
                targetReceiver = target,
                debugInfo = debugInfo,
                frame = Time.frameCount
            };
            HostFiredEvents.Add(log);
            return log;
        }

        static void Fire(string customEventName, Transform originObject, Vector3 originPoint, ICustomEventReceiver target, string debugInfo)
        {
            FiredEvent log = Log(customEventName, originObject, originPoint, target, debugInfo);
            if (string.IsNullOrEmpty(customEventName))
                return;
            if (target != null)
            {
                if (!IsGone(target) && target.SubscribesToEvent(customEventName))
                {
                    log.receiverCount = 1;
                    target.ReceiveEvent(customEventName, originPoint);
                }
                return;
            }
            receivers.RemoveAll(e => IsGone(e.receiver));
            foreach (ReceiverEntry e in receivers.ToArray())
            {
                if (IsGone(e.receiver) || !e.receiver.SubscribesToEvent(customEventName))
                    continue;
                log.receiverCount++;
                e.receiver.ReceiveEvent(customEventName, originPoint);
            }
        }

        /// <summary>Fires a custom event at the origin's position to every receiver subscribed to it.</summary>
        public static void FireCustomEvent(string customEventName, Transform originObject, bool logDupe = true)
        {
            // logDupe is ignored in this stub, and the event goes out even when it was never
            // declared or has already fired this frame. Real Master Audio logs an error and
            // returns for a custom event that does not exist. It also skips an event fired twice
            // within a frame, warning about it when logDupe is true.
            Fire(customEventName, originObject, originObject != null ? originObject.position : Vector3.zero, null, null);
        }

        /// <summary>
        /// The project's variant: the event goes to the receivers on that game object (and its children) only, as
        /// the callers use it (a character's sound receiver object); originObject, when given, is the position.
        /// </summary>
        public static void FireCustomEvent(string customEventName, GameObject receiverObject, string debugInfo, GameObject originObject = null)
        {
            GameObject from = originObject != null ? originObject : receiverObject;
            Transform t = from != null ? from.transform : null;
            Vector3 point = t != null ? t.position : Vector3.zero;
            FiredEvent log = Log(customEventName, t, point, null, debugInfo);
            log.targetObject = receiverObject;
            if (receiverObject == null || string.IsNullOrEmpty(customEventName))
                return;
            foreach (ICustomEventReceiver r in receiverObject.GetComponentsInChildren<ICustomEventReceiver>())
            {
                if (IsGone(r) || !r.SubscribesToEvent(customEventName))
                    continue;
                log.receiverCount++;
                r.ReceiveEvent(customEventName, point);
            }
        }

        /// <summary>The project's variant: the event goes to that one receiver only.</summary>
        public static void FireCustomEvent(string customEventName, ICustomEventReceiver receiver, string debugInfo, GameObject originObject)
        {
            if (receiver == null)
                return;
            Transform t = originObject != null ? originObject.transform : null;
            Fire(customEventName, t, t != null ? t.position : Vector3.zero, receiver, debugInfo);
        }

        /// <summary>The project's variant: fires from the Master Audio object itself (2D sounds).</summary>
        public static void FireCustomEventOnMasterAudio(string customEventName)
        {
            Transform t = instance != null ? instance.transform : null;
            Fire(customEventName, t, t != null ? t.position : Vector3.zero, null, "MasterAudio");
        }
    }
}
