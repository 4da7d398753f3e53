/*
 * Pulls soul rigid bodies that enter its trigger toward target and grows them while they stay.
 * Entering records the soul's rigid body and SoulReferences in allSouls, stops its glide fade-out
 * and fires sounds. Each FixedUpdate moves glidingRatio toward 1, and while it is below 1 applies
 * an attraction force and interpolates scale and gravity between base and maximum values. At 1 the
 * soul holds the maxima. Exiting calls OnExitGlideTrigger and removes the soul.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Collider2D))]
public class SoulGlider : MonoBehaviour
{
    public Transform target;
    public List<SoulValues> allSouls = new List<SoulValues>();
    /// <summary>
    /// Determine the speed with which the soul is attracted to the target.
    /// </summary>
    public float moveToTargetSpeed = 100f;
    /// <summary>
    /// Determine the speed at which the soul shrinks(>1f)/grows(<1f)
    /// </summary>
    public float glideOutSpeedRatio = 1;
    
    /// <summary>
    /// V2 includes gliding out
    /// </summary>
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag(UnderworldSoulParam.singleton.soulTag))
        {
            // Several tagged colliders on one soul add several entries. Remove drops every entry
            // with that rigid body.
            Rigidbody2D souls = collision.GetComponentInParent<Rigidbody2D>();
            if (souls)
            {
                var sr = souls.GetComponent<SoulReferences>();
                var sv = new SoulValues() { rigid = souls, soulRef = sr };

                sv.soulRef.StopGlideFadeOut(true);

                allSouls.Add(sv);

                MasterAudio.FireCustomEvent(sr.sounds.onSoulStartGrowing, sr.sounds.gameObject, "Start Soul Growing");
                // The one-shot sound fires only when the soul enters with a ratio below 0.5.
                if (sr.glidingRatio < 0.5f) 
                {
                    MasterAudio.FireCustomEvent(sr.sounds.onSoulFirstStartGrowingOneShot, sr.sounds.gameObject, "Start Soul Growing One shot");
                }
            }
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag(UnderworldSoulParam.singleton.soulTag))
        {
            Remove(collision.GetComponentInParent<Rigidbody2D>());
        }
    }

    void Remove(Rigidbody2D rig)
    {
        for (int i = 0; i < allSouls.Count; i++)
        {
            if (allSouls[i].rigid == rig)
            {
                allSouls[i].soulRef.OnExitGlideTrigger(glideOutSpeedRatio);
                allSouls.RemoveAt(i);
                i--;
            }
        }
    }

    public class SoulValues
    {
        public Rigidbody2D rigid;
        public SoulReferences soulRef;
    }

    /// <summary>
    /// Defaults the attraction point to this object.
    /// </summary>
    public void Start()
    {
        if (!target)
        {
            target = transform;
        }
    }

    public void FixedUpdate()
    {
        for (int i = 0; i < allSouls.Count; i++)
        {
            //Fail safe
            if (!allSouls[i].soulRef)
            {
                // Entries whose SoulReferences was destroyed are dropped, and i steps back so none
                // are skipped.
                allSouls.RemoveAt(i);
                i--;
            }
            else
            {
                // Changes by glideInSpeed per physics step. For example, 0.1 takes 10 steps to go
                // from 0 to 1.
                allSouls[i].soulRef.glidingRatio = Mathf.MoveTowards(allSouls[i].soulRef.glidingRatio, 1, UnderworldSoulParam.singleton.glideInSpeed);


                if (allSouls[i].soulRef.glidingRatio < 1)
                {
                    // The force scales with distance and mass, so the acceleration does not depend
                    // on mass. An offset of (2,0) at a speed of 100 gives 200 units/s² toward the
                    // target.
                    allSouls[i].rigid.AddForce((target.transform.position - (Vector3)allSouls[i].rigid.position) * moveToTargetSpeed * allSouls[i].rigid.mass);
                    // For example, with a maxScale of 3 and a ratio of 0.5, the scale is 1 + (3 -
                    // 1) × 0.5 = 2.
                    allSouls[i].soulRef.SetLocalScale(Vector3.one + (UnderworldSoulParam.singleton.maxScale * Vector3.one - Vector3.one) * allSouls[i].soulRef.glidingRatio);

                    allSouls[i].rigid.gravityScale = (UnderworldSoulParam.singleton.baseGravity + (UnderworldSoulParam.singleton.maxGravity - UnderworldSoulParam.singleton.baseGravity) * allSouls[i].soulRef.glidingRatio);
                }
                else
                {
                    allSouls[i].soulRef.SetLocalScale(Vector3.one * UnderworldSoulParam.singleton.maxScale);
                    allSouls[i].rigid.gravityScale = UnderworldSoulParam.singleton.maxGravity;
                }
            }
        }
    }
}
