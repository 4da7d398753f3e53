// Stand-in for Cinema Director's Cutscene player (CinemaDirector namespace; the real library can't be had here).
//
// A cutscene is a game object with a Cutscene; below it, track groups (ActorTrackGroup with an Actor,
// DirectorGroup...), below them tracks (TimelineTrack subclasses), below them items (CinemaGlobalEvent,
// CinemaActorEvent) each with its Firetime (and duration for actions).
// A test builds it in code:
//
//     var cut = new GameObject("Cut").AddComponent<Cutscene>(); cut.Duration = 3f;
//     var group = new GameObject("G").AddComponent<DirectorGroup>(); group.transform.parent = cut.transform;
//     var track = new GameObject("T").AddComponent<ActorItemTrack>(); track.transform.parent = group.transform;
//     var item = new GameObject("E").AddComponent<MyGlobalEvent>(); item.transform.parent = track.transform; item.Firetime = 1f;
//     cut.CutsceneFinished += (s, e) => ...;
//     cut.Play();   // then each frame (Cutscene.Update) RunningTime advances by Time.deltaTime * its playback speed
//
// An item triggers once when RunningTime reaches its Firetime (an actor event once per actor of its
// group). At Duration the cutscene ends (or starts again when it loops) and raises CutsceneFinished.
// Pause() holds the time, Play() resumes, Skip() triggers what is left and ends, Stop() rewinds silently.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CinemaDirector
{
    public enum CutsceneState
    {
        Inactive,
        Playing,
        PreviewPlaying,
        Scrubbing,
        Paused
    }

    public partial class CutsceneEventArgs : EventArgs
    {
        public CutsceneEventArgs()
        {
        }
    }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public partial class Cutscene : MonoBehaviour
    {
        [SerializeField]
        private float duration = 30f;
        [SerializeField]
        private float playbackSpeed = 1f;
        [SerializeField]
        private bool isSkippable = true;
        [SerializeField]
        private bool isLooping;
        [SerializeField]
        private bool canOptimize = true;

        [NonSerialized]
        private float runningTime;
        [NonSerialized]
        private CutsceneState state = CutsceneState.Inactive;
        [NonSerialized]
        private bool initialized;
        [NonSerialized]
        private readonly List<TimelineItem> items = new List<TimelineItem>();
        [NonSerialized]
        private readonly HashSet<TimelineItem> triggered = new HashSet<TimelineItem>();
        [NonSerialized]
        private readonly HashSet<TimelineItem> ended = new HashSet<TimelineItem>();

        [field: NonSerialized]
        public event CutsceneHandler CutsceneStarted;
        [field: NonSerialized]
        public event CutsceneHandler CutsceneFinished;
        [field: NonSerialized]
        public event CutsceneHandler CutscenePaused;

        public float Duration
        {
            get { return duration; }
            set { duration = Mathf.Max(0f, value); }
        }

        public float RunningTime
        {
            get { return runningTime; }
            set { runningTime = Mathf.Clamp(value, 0f, duration); }
        }

        public bool IsSkippable
        {
            get { return isSkippable; }
            set { isSkippable = value; }
        }

        /// <summary>Collects the items under the cutscene (sorted by fire time) and rewinds.</summary>
        public void initialize()
        {
            items.Clear();
            items.AddRange(GetComponentsInChildren<TimelineItem>(true));
            items.Sort((a, b) => a.Firetime.CompareTo(b.Firetime));
            foreach (TimelineItem item in items)
            {
                item.Initialize();
            }
            triggered.Clear();
            ended.Clear();
            initialized = true;
        }

        /// <summary>Caches the tracks and items (the same collection as initialize).</summary>
        public void Optimize()
        {
            if (canOptimize)
            {
                initialize();
            }
        }

        /// <summary>Starts from the beginning (collecting the items under it again), or resumes when paused.</summary>
        public void Play()
        {
            if (state == CutsceneState.Playing)
            {
                return;
            }
            if (state == CutsceneState.Paused)
            {
                state = CutsceneState.Playing;
                return;
            }
            initialize();
            runningTime = 0f;
            triggered.Clear();
            ended.Clear();
            state = CutsceneState.Playing;
            if (CutsceneStarted != null)
            {
                CutsceneStarted(this, new CutsceneEventArgs());
            }
        }

        public void Pause()
        {
            if (state == CutsceneState.Playing)
            {
                state = CutsceneState.Paused;
                if (CutscenePaused != null)
                {
                    CutscenePaused(this, new CutsceneEventArgs());
                }
            }
        }

        /// <summary>When skippable and running: triggers every item not yet triggered and ends (CutsceneFinished).</summary>
        public void Skip()
        {
            if (!isSkippable || state == CutsceneState.Inactive)
            {
                return;
            }
            runningTime = duration;
            ProcessItems(true);
            Finish();
        }

        /// <summary>Rewinds and stops, without CutsceneFinished.</summary>
        public void Stop()
        {
            foreach (TimelineItem item in items)
            {
                if (item != null)
                {
                    item.Stop();
                }
            }
            runningTime = 0f;
            triggered.Clear();
            ended.Clear();
            state = CutsceneState.Inactive;
        }

        protected virtual void Update()
        {
            if (state != CutsceneState.Playing)
            {
                return;
            }
            UpdateCutscene(Time.deltaTime);
        }

        /// <summary>Advances the cutscene by deltaTime (scaled by the playback speed); called by Update.</summary>
        public void UpdateCutscene(float deltaTime)
        {
            if (state != CutsceneState.Playing)
            {
                return;
            }
            float dt = deltaTime * playbackSpeed;
            runningTime = Mathf.Min(runningTime + dt, duration);
            ProcessItems(false, dt);
            if (state == CutsceneState.Playing && runningTime >= duration)
            {
                if (isLooping)
                {
                    runningTime = 0f;
                    triggered.Clear();
                    ended.Clear();
                }
                else
                {
                    Finish();
                }
            }
        }

        private void ProcessItems(bool ignorePause, float deltaTime = 0f)
        {
            foreach (TimelineItem item in items.ToArray())
            {
                if (!ignorePause && state != CutsceneState.Playing)
                {
                    return;
                }
                if (item == null || !item.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!triggered.Contains(item))
                {
                    if (item.Firetime > runningTime)
                    {
                        continue;
                    }
                    triggered.Add(item);
                    item.Fire();
                }
                TimelineAction action = item as TimelineAction;
                if (action != null && !ended.Contains(item))
                {
                    if (runningTime >= action.EndTime)
                    {
                        ended.Add(item);
                        action.EndAction();
                    }
                    else
                    {
                        action.UpdateAction(runningTime - action.Firetime, deltaTime);
                    }
                }
            }
        }

        private void Finish()
        {
            foreach (TimelineItem item in items.ToArray())
            {
                TimelineAction action = item as TimelineAction;
                if (action != null && triggered.Contains(item) && !ended.Contains(item))
                {
                    ended.Add(item);
                    action.EndAction();
                }
            }
            state = CutsceneState.Inactive;
            runningTime = 0f;
            triggered.Clear();
            ended.Clear();
            if (CutsceneFinished != null)
            {
                CutsceneFinished(this, new CutsceneEventArgs());
            }
        }
    }

    /// <summary>A group of tracks under a cutscene; actor groups give their items their actors.</summary>
    public abstract partial class TrackGroup : MonoBehaviour
    {
        /// <summary>
        /// The actors of this group: an actor group's Actor (a Transform property) or Actors (a list of
        /// Transforms), as the game's group classes declare them.
        /// </summary>
        public virtual List<GameObject> GetActorObjects()
        {
            List<GameObject> actors = new List<GameObject>();
            Type type = GetType();
            PropertyInfo single = type.GetProperty("Actor", BindingFlags.Instance | BindingFlags.Public);
            if (single != null && typeof(Transform).IsAssignableFrom(single.PropertyType))
            {
                Transform actor = single.GetValue(this) as Transform;
                if (actor != null)
                {
                    actors.Add(actor.gameObject);
                }
            }
            PropertyInfo multiple = type.GetProperty("Actors", BindingFlags.Instance | BindingFlags.Public);
            if (multiple != null)
            {
                IEnumerable<Transform> list = multiple.GetValue(this) as IEnumerable<Transform>;
                if (list != null)
                {
                    foreach (Transform actor in list)
                    {
                        if (actor != null)
                        {
                            actors.Add(actor.gameObject);
                        }
                    }
                }
            }
            return actors;
        }
    }

    /// <summary>A track: holds timeline items as children.</summary>
    public abstract partial class TimelineTrack : MonoBehaviour
    {
    }

    public partial class ActorItemTrack : TimelineTrack
    {
    }

    /// <summary>An item on a track, fired once when the cutscene reaches Firetime.</summary>
    public abstract partial class TimelineItem : MonoBehaviour
    {
        [SerializeField]
        protected float firetime;

        public float Firetime
        {
            get { return firetime; }
            set { firetime = Mathf.Max(0f, value); }
        }

        public Cutscene Cutscene
        {
            get { return GetComponentInParent<Cutscene>(); }
        }

        public TrackGroup TrackGroup
        {
            get { return GetComponentInParent<TrackGroup>(); }
        }

        public virtual void Initialize()
        {
        }

        public virtual void Stop()
        {
        }

        /// <summary>The actors of the item's track group.</summary>
        protected List<GameObject> GetActors()
        {
            TrackGroup group = TrackGroup;
            return group == null ? new List<GameObject>() : group.GetActorObjects();
        }

        internal virtual void Fire()
        {
        }
    }

    public abstract partial class CinemaGlobalEvent : TimelineItem
    {
        public abstract void Trigger();

        internal override void Fire()
        {
            Trigger();
        }
    }

    public abstract partial class CinemaActorEvent : TimelineItem
    {
        public abstract void Trigger(GameObject Actor);

        internal override void Fire()
        {
            foreach (GameObject actor in GetActors())
            {
                Trigger(actor);
            }
        }
    }

    /// <summary>An item with a duration: triggered at Firetime, updated while running, ended at EndTime.</summary>
    public abstract partial class TimelineAction : TimelineItem
    {
        [SerializeField]
        protected float duration = 1f;

        public float EndTime
        {
            get { return firetime + duration; }
        }

        internal virtual void UpdateAction(float time, float deltaTime)
        {
        }

        internal virtual void EndAction()
        {
        }
    }

    public enum TimelineTrackGenre
    {
        GenericTrack,
        ActorTrack,
        CharacterTrack,
        GlobalTrack,
        MultiActorTrack
    }

    public enum CutsceneItemGenre
    {
        GenericItem,
        ActorItem,
        GlobalItem,
        TransformItem,
        CurveClipItem,
        MultiActorCurveClipItem,
        AudioClipItem,
        CameraShot
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class CutsceneItemAttribute : Attribute
    {
        public string Category { get; private set; }
        public string Label { get; private set; }
        public CutsceneItemGenre[] Genres { get; private set; }

        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
            Category = category;
            Label = label;
            Genres = genres;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TimelineTrackAttribute : Attribute
    {
        public string Label { get; private set; }
        public TimelineTrackGenre[] TrackGenres { get; private set; }
        public CutsceneItemGenre[] AllowedItemGenres { get; private set; }

        public TimelineTrackAttribute(string label, TimelineTrackGenre trackGenre, params CutsceneItemGenre[] allowedItemGenres)
        {
            Label = label;
            TrackGenres = new TimelineTrackGenre[] { trackGenre };
            AllowedItemGenres = allowedItemGenres;
        }
    }
}
