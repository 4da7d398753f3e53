/*
 * Plays impact sounds when this object starts or stops touching others, through trigger or
 * collision callbacks as chosen by isCollision, with an optional layer filter. inTrigger counts
 * contacts per collider, so the enter sound fires when the first collider arrives and the exit
 * sound when the last one leaves. Sounds are chosen by speed from thresholds, and enter sounds
 * obey a cooldown. While in contact, Update plays or stops looped sounds according to the
 * rigidbody's speed.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlaySoundOnCollision : MonoBehaviour
{
    [Serializable]
    public class SoundInfo
    {
        public string soundName;
        public float speed;
    }
    [Header("Sound")]
    public SoundInfo[] collisionEnter;
    public SoundInfo[] collisionExit;
    /// <summary>
    /// Minimum time in seconds between two enter sounds.
    /// </summary>
    public float cooldown = 1.25f;
    
    [Serializable]
    public class SoundLoopInfo
    {
        public PlaySoundAndChangeVolume soundLoop;
        public float stopWhenVelocityUnder;
    }

    [Header("Links")]
    public Rigidbody2D toCheckSpeed;

    public SoundLoopInfo[] duringContact;
    /// <summary>
    /// Enter count per collider; a collider is removed when its count drops back to zero. Count is
    /// the number of distinct colliders, not the number of contacts.
    /// </summary>
    private Dictionary<Collider2D, int> inTrigger = new Dictionary<Collider2D, int>();
    private float lastTimeEvent;
    private bool inContact;

    [Header("Trigger")]
    public bool isCollision = false;
    public bool useLayerMask;
    [ShowOnCondition("useLayerMask", false)]
    public LayerMask mask;

    public void Start()
    {
        if (toCheckSpeed == null)
            toCheckSpeed = GetComponent<Rigidbody2D>();
    }

    public void OnDisable()
    {
        // Clearing here makes the next enable start with no contacts, so the first new enter plays
        // its sound again.
        inTrigger.Clear();
        inContact = false;
    }

    public void Update()
    {
        if (!inContact || toCheckSpeed == null || duringContact == null || duringContact.Length == 0)
            return;

        for (int i = 0; i < duringContact.Length; i++)
        {
            // Loops stop at or below the threshold and play only above 110% of it, and in between
            // they are left alone. With threshold 2, a loop stops at 2, plays above 2.2 and is
            // untouched at 2.1.
            if (toCheckSpeed.velocity.magnitude <= duringContact[i].stopWhenVelocityUnder)
                duringContact[i].soundLoop.Stop();
            else if(toCheckSpeed.velocity.magnitude > duringContact[i].stopWhenVelocityUnder*1.1f)
                duringContact[i].soundLoop.Play(false);
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        // The other object's layer becomes a single bit tested against mask: layer 8 is 256. With
        // useLayerMask off, every layer passes.
        if (isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask) == 0))
            return;
        
        if (!inTrigger.ContainsKey(other))
            inTrigger.Add(other, 1);
        else
            inTrigger[other] += 1;
        
        // The sound also plays again when the only collider present reports a second enter,
        // because Count is still one.
        if (inTrigger.Count == 1)
            PlayEnterSound(toCheckSpeed != null ? toCheckSpeed.velocity.magnitude : 0f);
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (!isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask) == 0))
            return;

        if (!inTrigger.ContainsKey(other.collider))
            inTrigger.Add(other.collider, 1);
        else
            inTrigger[other.collider] += 1;
        // Collisions use the contact's relative velocity, while triggers use this rigidbody's own
        // speed or 0 when there is none.
        if (inTrigger.Count == 1)
            PlayEnterSound(other.relativeVelocity.magnitude);
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask) == 0))
            return;

        // An exit from a collider that was never counted changes nothing, but the exit sound still
        // plays if no colliders remain.
        if (inTrigger.ContainsKey(other))
        {
            if (inTrigger[other] == 1)
                inTrigger.Remove(other);
            else
                inTrigger[other] -= 1;
        }
        if (inTrigger.Count == 0)
            PlayExitSound(toCheckSpeed != null ? toCheckSpeed.velocity.magnitude : 0f);
    }

    public void OnCollisionExit2D(Collision2D other)
    {
        if (!isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask) == 0))
            return;

        if (inTrigger.ContainsKey(other.collider))
        {
            if (inTrigger[other.collider] == 1)
                inTrigger.Remove(other.collider);
            else
                inTrigger[other.collider] -= 1;
        }
        if (inTrigger.Count == 0)
            PlayExitSound(other.relativeVelocity.magnitude);
    }

    private void PlayEnterSound(float speed)
    {
        inContact = true;

        string soundToPlay = string.Empty;
        // Picks the highest threshold not above speed. With thresholds 0, 5 and 10 and speed 7,
        // the 5 entry wins. Starting at -1 lets a threshold of 0 qualify. If no threshold matches,
        // the name stays empty and nothing is fired.
        float nearestSpeed = -1f;
        for (int i = 0; i < collisionEnter.Length; i++)
        {
            if (speed >= collisionEnter[i].speed && collisionEnter[i].speed > nearestSpeed)
            {
                nearestSpeed = collisionEnter[i].speed;
                soundToPlay = collisionEnter[i].soundName;
            }
        }
        // A zero lastTimeEvent means nothing has played yet. With cooldown 1.25, an enter at 3.0
        // blocks further enter sounds until after 4.25. The timestamp moves even when no sound was
        // chosen.
        if (lastTimeEvent == 0f || Time.time > lastTimeEvent + cooldown)
        {
            if (soundToPlay != string.Empty)
                MasterAudio.FireCustomEvent(soundToPlay, gameObject, "Start colliding ");
            lastTimeEvent = Time.time;
        }
        
        // A loop starts only when the impact speed is above its threshold; Update manages it
        // afterwards.
        for (int i = 0; i < duringContact.Length; i++)
        {
            if (speed > duringContact[i].stopWhenVelocityUnder)
                duringContact[i].soundLoop.Play(true);
        }
    }

    private void PlayExitSound(float speed)
    {
        inContact = false;

        string soundToPlay = string.Empty;
        float nearestSpeed = -1f;
        for (int i = 0; i < collisionExit.Length; i++)
        {
            if (speed >= collisionExit[i].speed && collisionExit[i].speed > nearestSpeed)
            {
                nearestSpeed = collisionExit[i].speed;
                soundToPlay = collisionExit[i].soundName;
            }
        }
        // Exit sounds have no cooldown, and every loop is stopped regardless of speed.
        if (soundToPlay != string.Empty)
            MasterAudio.FireCustomEvent(soundToPlay, gameObject, "Stop colliding ");

        for (int i = 0; i < duringContact.Length; i++)
        {
            duringContact[i].soundLoop.Stop();
        }
    }
}
