/*
 * Each frame, stops every listed loop whose rigidbody spins at or below its threshold in either
 * direction, and calls Play(false) on the others every frame they stay above it.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class PlaySoundDependingAngularVelocity : MonoBehaviour
{
    [Serializable]
    public class SoundLoopInfo
    {
        public PlaySoundAndChangeVolume soundLoop;
        public float stopWhenAngularVelocityUnder;
    }
    public SoundLoopInfo[] soundLoops;

    public void Update()
    {
        if (soundLoops.Length == 0)
            return;

        for (int i = 0; i < soundLoops.Length; i++)
        {
            if (Mathf.Abs(soundLoops[i].soundLoop.toCheckSpeed.angularVelocity) <= soundLoops[i].stopWhenAngularVelocityUnder)
                soundLoops[i].soundLoop.Stop();
            else
                soundLoops[i].soundLoop.Play(false);
        }
    }
}
