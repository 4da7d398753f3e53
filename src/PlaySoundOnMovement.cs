/*
 * Each frame, plays or stops every listed loop depending on whether its own rigidbody's linear
 * speed is above the loop's threshold, and stops them all when this component is disabled.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class PlaySoundOnMovement : MonoBehaviour
{
    [Serializable]
    public class SoundLoopInfo
    {
        public PlaySoundAndChangeVolume soundLoop;
        public float stopWhenVelocityUnder;
    }
    public SoundLoopInfo[] soundLoops;

    public void Update()
    {
        if (soundLoops.Length == 0)
            return;

        for (int i = 0; i < soundLoops.Length; i++)
        {
            // A loop with no rigidbody to read is treated as still and stopped.
            if (soundLoops[i].soundLoop.toCheckSpeed == null || soundLoops[i].soundLoop.toCheckSpeed.velocity.magnitude <= soundLoops[i].stopWhenVelocityUnder)
                soundLoops[i].soundLoop.Stop();
            else
                soundLoops[i].soundLoop.Play(false);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < soundLoops.Length; i++)
        {
            // Null entries, and entries without a loop, are skipped.
            if(soundLoops[i]!=null && soundLoops[i].soundLoop)
                soundLoops[i].soundLoop.Stop();
        }
    }
}
