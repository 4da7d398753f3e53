/*
 * A countdown timer driven by a coroutine on a host MonoBehaviour. Init creates or reuses a timer,
 * sets its duration and starts a per-frame update routine, and StartTimer arms the countdown.
 * While armed, each frame adds Time.deltaTime to the elapsed time and subtracts it from the
 * remaining time. IsElapsed reports when the countdown has reached zero.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Magic.Helpers
{
    public class MagicTimer
    {
        private bool initTimer = false;
        private bool started = false;

        private float totalTimeInSeconds;
        private float remainningTime;
        private float elapsedTime;
        private Coroutine run = null;

        public static MagicTimer Init(MonoBehaviour behavior, float timeInSeconds, bool immediateStart = false, MagicTimer timer = null)
        {
            MagicDebug.Assert((timeInSeconds < 0), "Try to set a negative Totaltime on MagicTimer. That's bad.");
            if (timer == null)
            {
                timer = new MagicTimer();
            }
            else
            {
                timer.StopTimer();
            }

            timer.SetTotaltime(timeInSeconds);
            timer.TimerIsNowInit();

            if (immediateStart)
            {
                timer.StartTimer();
            }

            // When a timer is reused, its previous routine is stopped on behavior first. behavior
            // must be non-null, because the new routine is then started on it without a check.
            if (behavior != null && timer.run != null)
            {
                behavior.StopCoroutine(timer.run);
            }

            timer.run = behavior.StartCoroutine(timer.TimerRoutine());
            return timer;
        }

        public IEnumerator TimerRoutine()
        {
            // this is never null for a plain object, so the loop runs until the coroutine is
            // stopped or its host is destroyed.
            while (this != null)
            {
                if (initTimer && started)
                {
                    elapsedTime += Time.deltaTime;
                    // Remaining time is clamped at 0 while elapsed time keeps growing past the
                    // total: a 2 s timer after 2.5 s reads remaining 0 and elapsed 2.5.
                    remainningTime = Math.Max(0, remainningTime - Time.deltaTime);
                }
                yield return null;
            }
        }

        private void TimerIsNowInit()
        {
            initTimer = true;
        }

        public float GetRemainingTime()
        {
            return remainningTime;
        }

        public void ResetElapsedTime()
        {
            elapsedTime = 0;
        }

        public float GetElapsedTime()
        {
            return elapsedTime;
        }

        public bool IsTimerStarted()
        {
            return started;
        }

        public float GetTotaltime()
        {
            return totalTimeInSeconds;
        }

        public void SetTotaltime(float time)
        {
            MagicDebug.Assert((time < 0), "Try to set a negative Totaltime on MagicTimer. That's bad.");
            totalTimeInSeconds = time;
        }

        public bool IsElapsed()
        {
            // An unstarted or stopped timer is never elapsed, even though StopTimer leaves
            // remaining time at 0.
            return (started && GetRemainingTime() <= 0);
        }

        public void StartTimer()
        {
            MagicDebug.Assert(!initTimer, "Timer not initialised. Use MagicTimer.Init(...) for timer definition.");
            started = true;
            elapsedTime = 0;
            remainningTime = totalTimeInSeconds;
        }

        public void StopTimer()
        {
            started = false;
            remainningTime = 0;
            elapsedTime = 0;
        }

        public void ResetTimer()
        {
            MagicDebug.Assert(!initTimer, "Timer not initialised. Use MagicTimer.Init(...) for timer definition.");
            StopTimer();
            StartTimer();
        }

        /// <summary>
        /// The update routine is restarted only when a host is passed; otherwise the existing
        /// routine keeps driving the timer.
        /// </summary>
        public void ResetTimer(float newTotalTime, MonoBehaviour behavior = null, bool startTimer = true)
        {
            MagicDebug.Assert(!initTimer, "Timer not initialised. Use MagicTimer.Init(...) for timer definition.");
            StopTimer();
            SetTotaltime(newTotalTime);
            if (startTimer)
            {
                StartTimer();
            }
            if (behavior != null)
            {
                if (run != null)
                {
                    behavior.StopCoroutine(run);
                }
                run = behavior.StartCoroutine(TimerRoutine());
            }
        }
    }
}
