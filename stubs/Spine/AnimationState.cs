// Stand-in for the Spine runtime's animations and AnimationState (Spine namespace; the real runtime can't be had here).
// An animation has a duration and timelines (event keys; bone rotate/translate keys); an AnimationState
// plays animations on tracks: Update(delta) advances them and raises Start, Interrupt, End, Dispose,
// Complete and Event on the entry and then on the state.
using System;
using System.Collections.Generic;

namespace Spine
{
    public interface Timeline
    {
        void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha);
    }

    /// <summary>Event keys: fires the events whose time lies in (lastTime, time].</summary>
    public partial class EventTimeline : Timeline
    {
        public float[] Frames;
        public Event[] Events;

        /// <summary>
        /// When lastTime is past time, as after a loop wraps, no key fires in this stub. Spine's
        /// EventTimeline instead fires the keys after lastTime up to the end, and then those from
        /// the start up to time.
        /// </summary>
        public void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha)
        {
            if (firedEvents == null)
            {
                return;
            }
            for (int i = 0; i < Frames.Length; i++)
            {
                float frame = Frames[i];
                bool inRange = lastTime < 0f ? frame <= time : frame > lastTime && frame <= time;
                if (inRange)
                {
                    firedEvents.Add(Events[i]);
                }
            }
        }
    }

    public partial class Animation
    {
        public string name;

        public string Name { get { return name; } }
        public float Duration { get; set; }
        public ExposedList<Timeline> Timelines { get; set; }

        /// <summary>
        /// A null timelines list becomes an empty one here, whereas Spine's Animation constructor
        /// throws ArgumentNullException for it.
        /// </summary>
        public Animation(string name, ExposedList<Timeline> timelines, float duration)
        {
            if (name == null) throw new ArgumentNullException("name");
            this.name = name;
            Timelines = timelines ?? new ExposedList<Timeline>();
            Duration = duration;
        }

        /// <summary>Poses the skeleton at time (wrapped when loop) and collects the events passed since lastTime.</summary>
        public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events, float alpha = 1f)
        {
            if (skeleton == null) throw new ArgumentNullException("skeleton");
            if (loop && Duration != 0f)
            {
                time %= Duration;
                if (lastTime > 0f) lastTime %= Duration;
            }
            foreach (Timeline timeline in Timelines)
            {
                timeline.Apply(skeleton, lastTime, time, events, alpha);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class AnimationStateData
    {
        private readonly Dictionary<KeyValuePair<Animation, Animation>, float> mixes = new Dictionary<KeyValuePair<Animation, Animation>, float>();

        public SkeletonData SkeletonData { get; private set; }
        public float DefaultMix { get; set; }

        public AnimationStateData(SkeletonData skeletonData)
        {
            if (skeletonData == null) throw new ArgumentNullException("skeletonData");
            SkeletonData = skeletonData;
        }

        public void SetMix(Animation from, Animation to, float duration)
        {
            mixes[new KeyValuePair<Animation, Animation>(from, to)] = duration;
        }

        /// <summary>
        /// A null from or to gives DefaultMix here, and SetMix stores a pair holding null. Spine's
        /// AnimationStateData throws ArgumentNullException for either null argument.
        /// </summary>
        public float GetMix(Animation from, Animation to)
        {
            float duration;
            if (from != null && to != null && mixes.TryGetValue(new KeyValuePair<Animation, Animation>(from, to), out duration))
            {
                return duration;
            }
            return DefaultMix;
        }
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    /// <summary>An animation playing (or queued) on a track.</summary>
    public partial class TrackEntry
    {
        internal AnimationState state;
        internal bool started;
        internal bool disposed;
        internal float trackLast = -1f;
        internal int completedLoops;

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TrackEnd { get; set; }
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float AnimationLast { get; set; }
        public float TimeScale { get; set; }
        public float Alpha { get; set; }
        public float MixTime { get; set; }
        public float MixDuration { get; set; }
        public TrackEntry Next { get; internal set; }
        public TrackEntry MixingFrom { get; internal set; }

        internal TrackEntry()
        {
            TimeScale = 1f;
            Alpha = 1f;
            TrackEnd = float.MaxValue;
        }

        /// <summary>The time in the animation (wrapped when looping).</summary>
        public float AnimationTime
        {
            get
            {
                float duration = AnimationEnd - AnimationStart;
                if (Loop)
                {
                    return duration == 0f ? AnimationStart : TrackTime % duration + AnimationStart;
                }
                return Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        internal void OnStart() { if (Start != null) Start(this); }
        internal void OnInterrupt() { if (Interrupt != null) Interrupt(this); }
        internal void OnEnd() { if (End != null) End(this); }
        internal void OnDispose() { if (Dispose != null) Dispose(this); }
        internal void OnComplete() { if (Complete != null) Complete(this); }
        internal void OnEvent(Event e) { if (Event != null) Event(this, e); }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    /// <summary>Plays animations on tracks. Update(delta) advances time; Apply(skeleton) poses the skeleton.</summary>
    public partial class AnimationState
    {
        private readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();
        private readonly ExposedList<Event> firedEvents = new ExposedList<Event>();

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public AnimationStateData Data { get; private set; }
        public float TimeScale { get; set; }

        public AnimationState(AnimationStateData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            Data = data;
            TimeScale = 1f;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;
        }

        /// <summary>
        /// Plays the animation of that name now. Spine throws for an unknown name; here an unknown
        /// animation is added to the data with a duration of 1 s, so that game logic waiting for its
        /// events goes on.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, FindOrCreate(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            TrackEntry current = GetCurrent(trackIndex);
            TrackEntry entry = NewEntry(trackIndex, animation, loop, current);
            SetCurrent(trackIndex, entry, true);
            return entry;
        }

        /// <summary>Removes the track's animation (End, Dispose) and its queue (Dispose).</summary>
        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
            {
                return;
            }
            tracks.Items[trackIndex] = null;
            EndEntry(current);
            for (TrackEntry next = current.Next; next != null; next = next.Next)
            {
                DisposeEntry(next);
            }
        }

        /// <summary>Advances every track by delta seconds (times TimeScale and the entry's TimeScale).</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null)
                {
                    continue;
                }
                float currentDelta = delta * current.TimeScale;
                if (current.Delay > 0f)
                {
                    current.Delay -= currentDelta;
                    if (current.Delay > 0f)
                    {
                        continue;
                    }
                    currentDelta = -current.Delay;
                    current.Delay = 0f;
                }
                if (!current.started)
                {
                    current.started = true;
                    RaiseStart(current);
                }
                float last = current.TrackTime;
                current.trackLast = last;
                current.TrackTime += currentDelta;
                current.MixTime += currentDelta;
                RaiseTimedEvents(current, last, current.TrackTime);
                if (tracks.Items[i] != current)
                {
                    continue;
                }
                TrackEntry next = current.Next;
                if (next != null && current.TrackTime >= next.Delay)
                {
                    float overflow = current.TrackTime - next.Delay;
                    next.Delay = 0f;
                    next.TrackTime = overflow * (next.TimeScale / Math.Max(current.TimeScale, 1e-6f));
                    current.Next = null;
                    SetCurrent(i, next, true);
                    continue;
                }
                if (current.TrackTime >= current.TrackEnd)
                {
                    ClearTrack(i);
                }
            }
        }

        /// <summary>Poses the skeleton with each track's animation at its time.</summary>
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException("skeleton");
            bool applied = false;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null || current.Delay > 0f)
                {
                    continue;
                }
                applied = true;
                float time = current.AnimationTime;
                current.Animation.Apply(skeleton, -1f, time, false, null, current.Alpha);
                current.AnimationLast = time;
            }
            return applied;
        }

        private Animation FindOrCreate(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException("animationName");
            Animation animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
            {
                animation = Data.SkeletonData.AddAnimation(animationName, 1f);
            }
            return animation;
        }

        private TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, TrackEntry last)
        {
            TrackEntry entry = new TrackEntry();
            entry.state = this;
            entry.TrackIndex = trackIndex;
            entry.Animation = animation;
            entry.Loop = loop;
            entry.AnimationStart = 0f;
            entry.AnimationEnd = animation.Duration;
            entry.AnimationLast = -1f;
            entry.MixDuration = last == null ? 0f : Data.GetMix(last.Animation, animation);
            return entry;
        }

        private void SetCurrent(int index, TrackEntry entry, bool interrupt)
        {
            while (tracks.Count <= index)
            {
                tracks.Add(null);
            }
            TrackEntry from = tracks.Items[index];
            tracks.Items[index] = entry;
            if (from != null && from != entry)
            {
                if (interrupt)
                {
                    from.OnInterrupt();
                    if (Interrupt != null) Interrupt(from);
                }
                // The replaced entry gets End and Dispose at once and is not kept as MixingFrom.
                // Spine keeps it as the new entry's MixingFrom and raises its End only when that
                // mix has finished.
                entry.MixingFrom = null;
                TrackEntry queued = from.Next;
                from.Next = null;
                EndEntry(from);
                for (; queued != null && queued != entry; queued = queued.Next)
                {
                    DisposeEntry(queued);
                }
            }
            if (entry.Delay <= 0f && !entry.started)
            {
                entry.started = true;
                RaiseStart(entry);
            }
        }

        private void RaiseStart(TrackEntry entry)
        {
            entry.OnStart();
            if (Start != null) Start(entry);
        }

        private void EndEntry(TrackEntry entry)
        {
            entry.OnEnd();
            if (End != null) End(entry);
            DisposeEntry(entry);
        }

        private void DisposeEntry(TrackEntry entry)
        {
            if (entry.disposed)
            {
                return;
            }
            entry.disposed = true;
            entry.OnDispose();
            if (Dispose != null) Dispose(entry);
        }

        /// <summary>Raises the Event keys passed in (last, now] (across loops) and Complete at each loop end or at the end.</summary>
        private void RaiseTimedEvents(TrackEntry entry, float last, float now)
        {
            float duration = entry.AnimationEnd - entry.AnimationStart;
            firedEvents.Clear();
            if (duration <= 0f)
            {
                CollectEvents(entry.Animation, last <= 0f ? -1f : last, now);
            }
            else if (entry.Loop)
            {
                int firstLoop = (int)(Math.Max(0f, last) / duration);
                int lastLoop = (int)(now / duration);
                for (int loop = firstLoop; loop <= lastLoop; loop++)
                {
                    float from = loop == firstLoop ? (last <= 0f && loop == 0 ? -1f : last - loop * duration) : -1f;
                    float to = Math.Min(now - loop * duration, duration);
                    CollectEvents(entry.Animation, from, to);
                }
            }
            else
            {
                CollectEvents(entry.Animation, last <= 0f ? -1f : last, Math.Min(now, duration));
            }
            Event[] fired = firedEvents.ToArray();
            foreach (Event e in fired)
            {
                entry.OnEvent(e);
                if (Event != null) Event(entry, e);
            }
            bool complete;
            if (entry.Loop)
            {
                int loops = duration <= 0f ? 0 : (int)(now / duration);
                complete = duration <= 0f ? entry.completedLoops == 0 : loops > entry.completedLoops;
                if (complete) entry.completedLoops = duration <= 0f ? 1 : loops;
            }
            else
            {
                complete = now >= duration && entry.completedLoops == 0;
                if (complete) entry.completedLoops = 1;
            }
            if (complete)
            {
                entry.OnComplete();
                if (Complete != null) Complete(entry);
            }
        }

        private void CollectEvents(Animation animation, float lastTime, float time)
        {
            foreach (Timeline timeline in animation.Timelines)
            {
                EventTimeline events = timeline as EventTimeline;
                if (events != null)
                {
                    events.Apply(null, lastTime, time, firedEvents, 1f);
                }
            }
        }
    }
}
