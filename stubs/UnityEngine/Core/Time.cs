// Stand-in for the engine's Time: deterministic clocks, each frame lasting EngineHost.FrameTime of unscaled time.
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static double s_FixedUnscaledTime;
        internal static double s_LevelLoadTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_SmoothDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedTimeStep;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;
        private static float s_MaximumDeltaTime = 1f / 3f;
        private static int s_CaptureFramerate;

        public static float time { get { return s_InFixedTimeStep ? (float)s_FixedTime : (float)s_Time; } }
        public static float deltaTime { get { return s_InFixedTimeStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_InFixedTimeStep ? (float)s_FixedUnscaledTime : (float)s_UnscaledTime; } }
        public static double unscaledTimeAsDouble { get { return s_InFixedTimeStep ? s_FixedUnscaledTime : s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_InFixedTimeStep ? fixedUnscaledDeltaTime : s_UnscaledDeltaTime; } }
        public static float fixedTime { get { return (float)s_FixedTime; } }
        public static float fixedUnscaledDeltaTime { get { return s_TimeScale > 0f ? s_FixedDeltaTime / s_TimeScale : s_FixedDeltaTime; } }
        /// <summary>
        /// Here this clock moves only by the simulated frame steps that BeginFrame adds, the same
        /// as unscaledTime, unlike Unity, where realtimeSinceStartup follows the real wall clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - (float)s_LevelLoadTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        public static bool inFixedTimeStep { get { return s_InFixedTimeStep; } }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || value > 100f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        internal static void BeginFrame()
        {
            s_FrameCount++;
            float unscaled = s_CaptureFramerate > 0 ? 1f / s_CaptureFramerate : EngineHost.FrameTime;
            s_UnscaledDeltaTime = unscaled;
            s_UnscaledTime += unscaled;
            s_DeltaTime = Math.Min(unscaled, s_MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_FrameCount <= 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime <= s_Time + 1e-6)
            {
                s_FixedTime += s_FixedDeltaTime;
                s_FixedUnscaledTime += fixedUnscaledDeltaTime;
                return true;
            }
            return false;
        }

        internal static void MarkLevelLoad()
        {
            s_LevelLoadTime = s_Time;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_FixedTime = 0;
            s_FixedUnscaledTime = 0;
            s_LevelLoadTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_SmoothDeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedTimeStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_MaximumDeltaTime = 1f / 3f;
            s_CaptureFramerate = 0;
        }
    }
}
