/*
 * A FallingPlatform whose Rigidbody2D tips under load, with its center of mass moved below the
 * pivot in Start. Each Update prunes the colliders registered through AddItemOnPlatform. It then
 * either starts the fall once HasReachedRotationLimit is true, or, when auto-recentering, eases
 * the platform back to its starting pose after it has stood empty for a while. The same Update
 * drives the rolling and stop sounds from the angular velocity, halts outward spin at the limit
 * when blocking is on, and caps angular velocity before calling base.Update. Outside pushers go
 * through AddForceAtPosition or ShouldAddForce so that the blocked limit is respected.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
public class UnstablePlatform : FallingPlatform
{
    /// <summary>
    /// Degrees either side of upright. HasReachedRotationLimit compares the folded rigidbody
    /// rotation against this, so with 60, any tilt past ±60 counts as reaching the limit.
    /// </summary>
    [Header("Rotation Unstable")]
    public float rotationLimit = 60;

    /// <summary>
    /// When true, tilting never starts the fall; Update calls HandleRotationLimit instead, and
    /// ShouldAddForce refuses some pushes at the limit. When false, reaching the limit starts the
    /// fall.
    /// </summary>
    public bool blockAtRotationLimit = false;
    public bool autoRecenter = false;
    /// <summary>
    /// Seconds with nobody registered before recentering begins; maxDurationAutoCenter is how many
    /// further seconds the eased return takes.
    /// </summary>
    public float autoCenterDelay = 2f;
    public float maxDurationAutoCenter = 3.5f;
    public bool autoRecenterIsOnlyRotation = false;

    public float rotationSpeed = 100f;
    public float playerFollowSpeed = 18f;
    /// <summary>
    /// Update clamps rigid.angularVelocity to ±this value (degrees per second) every frame.
    /// </summary>
    public float maxAngularVelocity = 20f;

    [Header("Sound")]
    public GameObject soundReceiver;
    public string rockRotationRightSE = "GPE_Rock_Huge_Roll_Start_A";
    public string rockRotationLeftSE = "GPE_Rock_Huge_Roll_Start_B";
    /// <summary>
    /// Below this absolute angular velocity, the rolling loop counts as stopped.
    /// </summary>
    public float minAngularVelocity = 0.1f;
    public float angularVelocityHeavyThreshold = 15f;
    public string rockRotationStopLoopSE = "GPE_Rock_Huge_Roll_Stop_Lp";
    public string rockRotationStopLightSE = "GPE_Rock_Huge_Roll_Stop_Lgt";
    public string rockRotationStopHeavySE = "GPE_Rock_Huge_Roll_Stop_Hvy";
    public float impactVelocityHeavyThreshold = 15f;
    public string rockImpactLightSE = "GPE_Rock_Huge_Hit_Lgt";
    public string rockImpactHeavySE = "GPE_Rock_Huge_Hit_Hvy";

    /// <summary>
    /// Colliders standing on the platform. It is filled only through AddItemOnPlatform and pruned
    /// each Update, and its count decides whether auto-recenter runs.
    /// </summary>
    readonly List<Collider2D> colliderOnMe = new List<Collider2D>();

    private Quaternion initialRot;
    private Vector3 initialPos;
    /// <summary>
    /// Seconds since colliderOnMe became empty; it is reset to zero whenever someone is on the
    /// platform.
    /// </summary>
    private float timeSinceNobodyOnMe = 0f;
    /// <summary>
    /// Rotation (z, in degrees) and position snapshot taken when recentering starts; the ease runs
    /// from this pose to initialRot and initialPos.
    /// </summary>
    private float lastTimeSomeoneWasOnMeRot = 0f;
    private Vector3 lastTimeSomeoneWasOnMePos;
    /// <summary>
    /// Set true while someone is on the platform, so the snapshot is retaken exactly once per
    /// recenter.
    /// </summary>
    private bool fistTimeSinceNobodyOnMeAndDelay;

    private bool isPlayingSound = false;
    /// <summary>
    /// Sign of the angular velocity when the current rolling sound started. A change of sign
    /// restarts the sound, and HandleRotationLimit compares this sign with the sign of the
    /// rotation.
    /// </summary>
    private float lastAngularVelocitySign;

    /// <summary>
    /// The point that ShouldAddForce measures push positions from; it falls back to this transform.
    /// </summary>
    private Transform centerOfMass;

    public override void Start()
    {
        base.Start();
        if (!rigid)
        {
            rigid = GetComponentInParent<Rigidbody2D>();
        }
        //set the mass center mostly down
        if (rigid)
        {
            // A child found with the CenterOfMass tag sets how far below the pivot the mass sits.
            // Only the absolute value of its local y is used, and it always points down. Without
            // such a child, the center goes one unit down.
            centerOfMass = MagicGameObject.FindComponentInChildWithTag<Transform>(gameObject, "CenterOfMass");
            if (!centerOfMass)
            {
                centerOfMass = transform;
                rigid.centerOfMass = Vector3.down;
            }
            else {
                rigid.centerOfMass = Vector3.down * Mathf.Abs(centerOfMass.localPosition.y);
            }
        }
        // The pose at start is the target that auto-recenter eases back to.
        initialRot = transform.rotation;
        initialPos = transform.position;
        timeSinceNobodyOnMe = 0f;
        if (soundReceiver == null)
        {
            soundReceiver = gameObject;
        }
        lastTimeSomeoneWasOnMeRot = transform.rotation.eulerAngles.z;
        lastTimeSomeoneWasOnMePos = transform.position;
    }

    public override void Update()
    {
        //clean colliderOnMe
        for (int i = 0; i < colliderOnMe.Count; i++)
        {
            // Drops colliders that were destroyed or that myCol no longer touches; i-- keeps the
            // index on the element that shifted into this slot.
            if (!colliderOnMe[i] || !myCol.CollideWith(colliderOnMe[i]))
            {
                colliderOnMe.RemoveAt(i);
                i--;
            }
        }

        //if not already falling...
        if (!alreadyFalling && !fallen)
        {
            // Tilting past the limit without blocking begins the fall. Once alreadyFalling or
            // fallen is set, this whole branch is skipped.
            if (!blockAtRotationLimit && HasReachedRotationLimit())
            {
                StartFalling();
            }
            //if no block at limit, check for auto-recenter if used
            else if (autoRecenter)
            {
                //if nobody on me, check if auto recenter and
                if (colliderOnMe.Count <= 0)
                {
                    // The timer accumulates only while the platform is empty and not falling. The
                    // recenter below waits for both this delay and a nearly still body, under 1
                    // degree per second.
                    timeSinceNobodyOnMe += Time.deltaTime;
                    //if I want to recenter myself and I waited long enough
                    if (timeSinceNobodyOnMe > autoCenterDelay)
                    {
                        //RECENTER only if angular velocity is low
                        if (Mathf.Abs(rigid.angularVelocity) < 1)
                        {
                            //activate once
                            if (fistTimeSinceNobodyOnMeAndDelay)
                            {
                                fistTimeSinceNobodyOnMeAndDelay = false;
                                lastTimeSomeoneWasOnMeRot = transform.rotation.eulerAngles.z;
                                lastTimeSomeoneWasOnMePos = transform.position;
                            }

                            //RECENTER the platform in x seconds
                            float tRot = Mathf.Max((timeSinceNobodyOnMe - autoCenterDelay) / maxDurationAutoCenter, 0f);
                            // tRot runs from 0 at the end of the delay to 1 after
                            // maxDurationAutoCenter more seconds. For example, with a delay of 2,
                            // a duration of 3.5 and 3.75 s empty, tRot is (3.75 - 2) / 3.5 = 0.5,
                            // halfway. Rotation is only written while tRot is at most 1.
                            if (tRot <= 1f)
                            {
                                transform.rotation = Quaternion.Lerp(Quaternion.Euler(0f, 0f, lastTimeSomeoneWasOnMeRot), initialRot, tRot);
                            }
                            // Position eases with the same factor, clamped to 1. It moves only
                            // when position recentering is on, the snapshot lies more than about
                            // 0.32 units from the start (0.1 squared distance), and the snapshot
                            // is not the origin.
                            Vector3 diffPos = initialPos - lastTimeSomeoneWasOnMePos;
                            //move the platform only if it has to, avoid bug in editor
                            if (!autoRecenterIsOnlyRotation && diffPos.sqrMagnitude > 0.1f && lastTimeSomeoneWasOnMePos != Vector3.zero)
                            {
                                transform.position = lastTimeSomeoneWasOnMePos + Mathf.Clamp(tRot, 0f, 1f) * diffPos;
                            }
                        }
                    }
                }
                else
                {
                    // Someone is on the platform: restart the empty timer and arm the one-time
                    // snapshot for the next recenter.
                    timeSinceNobodyOnMe = 0f;
                    fistTimeSinceNobodyOnMeAndDelay = true;
                }
            }
        }
        //sound management


        float angV = rigid.angularVelocity;
        //too low angular velocity or not falling
        if (Mathf.Abs(angV) < minAngularVelocity)
        {
            //is playing, must stop loop
            if (isPlayingSound)
            {
                //SFX
                MasterAudio.FireCustomEvent(rockRotationStopLoopSE, soundReceiver, "Event from UnstablePlatform");
                // Dropping under minAngularVelocity ends the loop once; isPlayingSound keeps the
                // stop event from firing every frame.
                isPlayingSound = false;
            }
        }
        else if (!isPlayingSound || lastAngularVelocitySign != Mathf.Sign(angV))
        {
            // Starts the direction-specific rolling sound when rolling begins or reverses. Going
            // from +5 to -5 deg/s fires the left sound and records sign -1; rolling on in the same
            // direction does not refire it.
            string sound = Mathf.Sign(angV) < 0 ? rockRotationLeftSE : rockRotationRightSE;
            //SFX
            MasterAudio.FireCustomEvent(sound, soundReceiver, "Event from UnstablePlatform");
            isPlayingSound = true;
            lastAngularVelocitySign = Mathf.Sign(angV);
        }


        //blocking at limit
        if (blockAtRotationLimit && HasReachedRotationLimit())
        {
            // Runs every frame while blocked at the limit; it zeroes spin only when the platform
            // is still turning outward.
            HandleRotationLimit();
        }

        if (rigid)
        {
            // Caps spin in both directions; with the default of 20, an angular velocity of 35
            // becomes 20.
            rigid.angularVelocity = Mathf.Clamp(rigid.angularVelocity, -maxAngularVelocity, maxAngularVelocity);
        }

        base.Update();
    }

    /// <summary>
    /// Stops the platform at the limit when its last recorded spin direction matches the side it is
    /// tilted to. It picks a heavy, light or plain loop-stop sound from the current speed, then
    /// zeroes the angular velocity. Spin recorded in the other direction leaves the body untouched.
    /// </summary>
    private void HandleRotationLimit()
    {
        if (lastAngularVelocitySign == Mathf.Sign(rigid.rotation))
        {
            if (isPlayingSound)
            {
                isPlayingSound = false;

                if (Mathf.Abs(rigid.angularVelocity) >= angularVelocityHeavyThreshold)
                {
                    //SFX
                    MasterAudio.FireCustomEvent(rockRotationStopHeavySE, soundReceiver, "Event from UnstablePlatform ");
                }
                else if (Mathf.Abs(rigid.angularVelocity) > minAngularVelocity)
                {
                    //SFX
                    MasterAudio.FireCustomEvent(rockRotationStopLightSE, soundReceiver, "Event from UnstablePlatform ");
                }
                else
                {
                    //SFX
                    MasterAudio.FireCustomEvent(rockRotationStopLoopSE, soundReceiver, "Event from UnstablePlatform ");

                }
            }
            rigid.angularVelocity = 0;
        }
    }

    /// <summary>
    /// Forwards a push to the rigidbody unless ShouldAddForce refuses it.
    /// </summary>
    public void AddForceAtPosition(Vector2 force, Vector2 position)
    {
        if (rigid && ShouldAddForce(position))
        {
            rigid.AddForceAtPosition(force, position);
        }
    }

    /// <summary>
    /// Returns true unless blocking is on, the limit is reached, and the push point's horizontal
    /// offset from centerOfMass fails the sign tests below. Calling it also rewrites rigid.rotation
    /// through HasReachedRotationLimit.
    /// </summary>
    public bool ShouldAddForce(Vector2 position)
    {
        bool block = false;
        if (rigid && blockAtRotationLimit && HasReachedRotationLimit())
        {
            //block add force if push makes it fall even further
            Vector2 posE = position - (Vector2)centerOfMass.position;
            // Example: rotation -70 with limit 60, and a push 0.5 units right of centerOfMass.
            // Sign(0.5) = 1 differs from Sign(-70) = -1, so the push is refused.
            if (Mathf.Sign(posE.x) != Mathf.Sign(rigid.rotation) ||
                 ((Mathf.Sign(posE.x) < 0 && rigid.rotation < 180 && rigid.rotation > 0)
                  || (Mathf.Sign(posE.x) > 0 && (rigid.rotation > 180 || rigid.rotation < 0))))
            {
                block = true;
            }
        }
        return !block;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Impact sounds play only for collisions on the Ground layer (layer 31 excluded) and only
        // while a rigidbody exists; the relative speed picks the heavy or light sound.
        if (collision.gameObject.layer != LayerMask.NameToLayer("Ground") || collision.gameObject.layer == 31 || !rigid)
        {
            return;
        }

        if (collision.relativeVelocity.magnitude >= impactVelocityHeavyThreshold)
        {
            //SFX
            MasterAudio.FireCustomEvent(rockImpactHeavySE, soundReceiver, "Event from UnstablePlatform ");
        }
        else
        {
            //SFX
            MasterAudio.FireCustomEvent(rockImpactLightSE, soundReceiver, "Event from UnstablePlatform ");
        }
    }
    /// <summary>
    /// Registers a collider as standing on the platform. Update removes it once myCol no longer
    /// collides with it, so callers must add it again on each new contact.
    /// </summary>
    public void AddItemOnPlatform(Collider2D col)
    {
        colliderOnMe.AddUniqueList(col);

    }

    /// <summary>
    /// Replaces the base fall: frees all rigidbody constraints so the body can move and rotate
    /// freely, calls ActivatePlatformMover, and destroys the object 10 seconds later.
    /// </summary>
    protected override void EffectiveFalling()
    {
        fallen = true;
        rigid.constraints = RigidbodyConstraints2D.None;

        ActivatePlatformMover();
        Destroy(gameObject, 10f);
    }

    /// <summary>
    /// Folds rigid.rotation toward ±180 and writes it back, so every caller changes the body's
    /// rotation value as a side effect. For example, 370 becomes 10 and 200 becomes -160. With
    /// rotationLimit 60, -160 meets z &lt;= -60 and 70 meets the last clause, while 30 returns
    /// false.
    /// </summary>
    public bool HasReachedRotationLimit()
    {
        float z = rigid.rotation;

        if (z > 360 )
        {
            z %= 360;
            rigid.rotation = z;
        }

        if (Mathf.Abs(z) > 180 )
        {
            z += -Mathf.Sign(z) * 360;
            rigid.rotation = z;
        }

        return  (z <= 360 - rotationLimit && z > 180) || (z <= -rotationLimit) || (z >= rotationLimit && z < 180);
    }

}
