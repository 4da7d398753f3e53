/*
 * A trigger zone that pushes IWindPushable objects. Do registers each eligible pushable once as it
 * enters, gives it a random force multiplier and calls its AddWind. Each FixedUpdate first drops
 * entries that are gone or no longer report being pushed, then applies a force to every remaining
 * entry. That force runs either along direction or away from objectPosition, turned by the owner's
 * rotation and flipped by its sprite direction. Leaving the trigger, disabling the component or
 * destroying it calls RemoveWind on the affected pushables.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class Wind : MonoBehaviour
{

    [Header("Force")]
    [Tooltip("If true, instead of an absolute vector, apply force from vector between gameobject and target")]
    public bool forceFromObjectPositon = false;
    /// <summary>
    /// Base strength; each applied vector is scaled by this and by the entry's random ratio.
    /// </summary>
    public float force;
    /// <summary>
    /// Passed to ReceiveForceFromWind; WindPushable then multiplies the force by mass, so every
    /// body gets the same acceleration.
    /// </summary>
    public bool massIndependent = false;
    [ShowOnCondition("forceFromObjectPositon", true)]
    public Vector2 direction = Vector2.zero;
    /// <summary>
    /// Origin for radial pushes; Awake defaults it to this transform.
    /// </summary>
    [ShowOnCondition("forceFromObjectPositon", false)]
    public Transform objectPosition;

    [Header("Links")]
    [Tooltip("controller that own this wind (like an enemy, a croco for exemple). Can be null.")]
    public Custom2DController owner;
    public Collider2D myCol;

    /// <summary>
    /// Bounds of the multiplier drawn once when an object enters; with both at 1, every entry gets
    /// exactly 1.
    /// </summary>
    [Header("Links")]
    public float minRandomForceRatio = 1f;
    public float maxRandomForceRatio = 1f;

    [Header("Target")]
    public bool followOwnerRotation = true;
    [Tooltip("If set to true, any player in wind will be pushed with corresponding animation and will not be able to move anymore")]
    public bool disableInputOnPlayer = true;
    [Tooltip("If set to true, will also affect players and controlled")]

    public bool effectOnPlayers = true;
    [Tooltip("If set to true, will also affect enemies and lavamonsters")]
    public bool effectOnEnemies = false;
    [Tooltip("If set to true, will also any object with a Windpushable component wich has no controller")]
    public bool effectOnWindPushable = true;
    /// <summary>
    /// When on, only colliders whose layer bit is set in layerMask are handled, both on enter and
    /// on exit.
    /// </summary>
    public bool useLayerMask = false;
    [ShowOnCondition("useLayerMask", false)]
    public LayerMask layerMask;

    /// <summary>
    /// One registered pushable, together with the random multiplier it keeps for its whole stay.
    /// </summary>
    public class PushableAndForce
    {
        public IWindPushable pushable;
        public float force;
    }

    private List<PushableAndForce> pushableAndForce;

    void Awake()
    {
        if (myCol == null)
        {
            myCol = GetComponent<Collider2D>();
        }
        pushableAndForce = new List<PushableAndForce>();
        if(objectPosition == null)
        {
            objectPosition = transform;
        }
    }

    void FixedUpdate()
    {
        // Cleanup runs before the forces, so removed entries get no push on this step.
        CleanUp();
        ApplyForcesOnControllers();
    }

    void ApplyForcesOnControllers()
    {
        for (int i = 0; i < pushableAndForce.Count; i++)
        {
            if (forceFromObjectPositon)
            {
                ForceFromObject(pushableAndForce[i]);
            }
            else
            {
                AbsoluteForce(pushableAndForce[i]);
            }
        }
    }

    /// <summary>
    /// Pushes along the unit vector from objectPosition to the pushable, so strength does not fall
    /// off with distance. A pushable at (3,4) from the origin, with force 10 and ratio 1, gets
    /// (6,8). With an owner, the vector is turned by the owner's rotation when followOwnerRotation
    /// is set, and its x is multiplied by GetSpriteDirection.
    /// </summary>
    void ForceFromObject(PushableAndForce contr)
    {
        Vector2 normalized = (contr.pushable.GetPosition() - objectPosition.position).normalized;
        // if has owner, don't force if we want gap in axed between owner and target
        if (owner)
        {
            Vector2 windVector = (followOwnerRotation ? owner.transform.rotation : Quaternion.identity) * normalized;
            windVector.x *= owner.GetSpriteDirection();

            contr.pushable.ReceiveForceFromWind(windVector * force * contr.force, massIndependent);
        }
        else
        {
            contr.pushable.ReceiveForceFromWind(normalized * force * contr.force, massIndependent);
        }
    }

    /// <summary>
    /// With an owner, a grounded target under a level or downward wind is pushed along its own
    /// right axis (its rotation times Vector2.right) rather than along direction; that axis has its
    /// y negated when the target is left of the owner. Otherwise direction times force is turned by
    /// the owner's rotation. Example: direction (1,0), force 10, identity rotation, sprite
    /// direction -1 and ratio 1.2 give (-12,0).
    /// </summary>
    void AbsoluteForce(PushableAndForce contr)
    {
        if (owner)
        {
            Vector2 forceVect;
            if (direction.y <= 0f && contr.pushable.GetIsGrounded())
            {
                Vector2 posE = contr.pushable.GetPosition() - owner.transform.position;
                Vector2 zAxisRot = contr.pushable.GetRotation() * Vector2.right;

                //objet à droite de la vent, donc force vers le bas
                if (posE.x < 0f)
                {
                    zAxisRot.y *= -1;
                }

                forceVect = zAxisRot * force;
                forceVect.x *= owner.GetSpriteDirection();
            }
            else
            {
                forceVect = (followOwnerRotation ? owner.transform.rotation : Quaternion.identity) * (direction * force);
                forceVect.x *= owner.GetSpriteDirection();
            }
            contr.pushable.ReceiveForceFromWind(forceVect * contr.force, massIndependent);
        }
        else
        {
            // Without an owner, the raw direction is applied unrotated.
            contr.pushable.ReceiveForceFromWind(direction * force * contr.force, massIndependent);
        }
    }

    void CleanUp()
    {
        for (int i = 0; i < pushableAndForce.Count; i++)
        {
            // The entry's null check comes first, so .pushable is never read on a null entry.
            if (pushableAndForce[i] == null || pushableAndForce[i].pushable.IsNull() || !pushableAndForce[i].pushable.IsPushed())
            {
                // Turning the trigger off and back on after one fixed frame lets colliders still
                // inside raise OnTriggerEnter2D again. A removed pushable that is still
                // overlapping can then be registered afresh by Do.
                myCol.enabled = false;
                pushableAndForce.RemoveAt(i);
                i--;
                MagicUtility.RunAfterOneFixedFrame(SingletonMagic<GlobalGameplayManager>.singleton, () =>
                {
                    myCol.enabled = true;
                });
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (enabled)
        {
            Do(coll);
        }
    }

    void Do(Collider2D coll)
    {
        if (!enabled)
        {
            return;
        }

        // Bit test: a collider on layer 8 passes only if bit 1<<8 = 256 is set in the mask.
        if (!useLayerMask || (layerMask.value & (1 << coll.gameObject.layer)) != 0)
        {
            IWindPushable pushable = coll.gameObject.transform.GetComponentInParent<IWindPushable>();
            if (pushable != null)
            {
                // Skips the owner itself, recognised by sharing the owner's position.
                if (!owner || pushable.GetPosition() != owner.GetPosition())
                {
                    bool should = pushable.CanBePushedByWind(effectOnPlayers, effectOnEnemies, effectOnWindPushable);
                    if (should)
                    {
                        // Each pushable is registered once, compared by reference, even when
                        // several of its colliders enter.
                        bool alreadyAdded = false;
                        for (int i = 0; i < pushableAndForce.Count; i++)
                        {
                            if (pushableAndForce[i].pushable == pushable)
                            {
                                alreadyAdded = true;
                                break;
                            }
                        }
                        if (!alreadyAdded)
                        {
                            // The ratio is drawn once here and kept until the entry is removed.
                            pushableAndForce.Add(new PushableAndForce() { pushable = pushable, force = Random.Range(minRandomForceRatio, maxRandomForceRatio) });
                            pushable.AddWind(this, transform, disableInputOnPlayer);
                        }
                    }
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        // Mirrors the layer test in Do, then removes every entry for this pushable and tells it
        // this wind is gone.
        if (!useLayerMask || (layerMask.value & (1 << coll.gameObject.layer)) != 0)
        {
            IWindPushable pushable = coll.gameObject.transform.GetComponentInParent<IWindPushable>();
            if (pushable != null)
            {
                for (int i = 0; i < pushableAndForce.Count; i++)
                {
                    if (pushableAndForce[i].pushable == pushable)
                    {
                        pushable.RemoveWind(this);
                        pushableAndForce.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tells every registered pushable that this wind is gone, then clears the list, so a repeated
    /// call does nothing.
    /// </summary>
    void OnDisable()
    {
        for (int i = 0; i < pushableAndForce.Count; i++)
        {
            pushableAndForce[i].pushable.RemoveWind(this);
        }
        pushableAndForce.Clear();
    }

    /// <summary>
    /// Reuses the release, so destruction while enabled also notifies the pushables.
    /// </summary>
    void OnDestroy()
    {
        OnDisable();
    }

}
