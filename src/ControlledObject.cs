/*
 * Keeps an object attached to one Custom2DController and reshapes it to match that controller's
 * animation state. Each frame, Update runs three steps in a fixed order: automatic attachment when
 * attachToFirstDisponible is set, hand-over to a queued next controller when it is not, then the
 * TransformScaler reaction. AttachTo and DetachFrom are the only places that change attachedTo,
 * and they keep the BoneFollower animator and toActivateOnAttach in step with it.
 */
using Magic.Helpers;
using Spine.Unity;
using UnityEngine;

#pragma warning disable 0108

public class ControlledObject : MonoBehaviour
{
    [Header("Attach")]
    public BoneFollower boneFollower;
    /// <summary>
    /// Chooses the mode: true scans the spawner lists for a controller, false relies on
    /// AttachToController and nextControlled.
    /// </summary>
    public bool attachToFirstDisponible;
    private Custom2DController attachedTo;

    public GameObject toActivateOnAttach;

    public TransformScaler transformScaler;
    [Header("Behavior")]
    public TransformScaler.Transformation baseTransformation;
    public TransformScalerOnAnim[] transformScalerOnAnim;
    /// <summary>
    /// Last transformation started, so the scaler is restarted only when the wanted one changes.
    /// </summary>
    private TransformScaler.Transformation lastTransformation;
    /// <summary>
    /// Seconds still to wait after leaving a matched animation state before base is restored;
    /// AttachTo resets it to zero.
    /// </summary>
    float nextWait;

    [System.Serializable]
    public class TransformScalerOnAnim
    {
        public string animStateName;
        public TransformScaler.Transformation transformation;
        public float delayAfterOut;
    }

    /// <summary>
    /// Controller to move to once the current one is gone, disabled or inactive; set by
    /// AttachToController from a ControllableEnemy.
    /// </summary>
    Custom2DController nextControlled;
    private void OnEnable()
    {
        if (boneFollower == null)
            boneFollower = GetComponent<BoneFollower>();
    }


    void Update()
    {
        AutoAttachBehavior();
        NextControlledBehavior();
        TransformScalerUpdate();
    }

    private void TransformScalerUpdate()
    {
        if (transformScaler == null)
            return;
        if (attachedTo)
        {
            bool validStateName = false;
            // Every matching entry is handled, so with two entries for the same state the later
            // one's transformation and delay win.
            for (int i = 0; i < transformScalerOnAnim.Length; i++)
            {
                if (attachedTo.CurrentStateInfo.IsName(transformScalerOnAnim[i].animStateName))
                {
                    validStateName = true;
                    if (transformScalerOnAnim[i].transformation != lastTransformation)
                    {
                        transformScaler.StartTransformation(transformScalerOnAnim[i].transformation);
                        lastTransformation = transformScalerOnAnim[i].transformation;
                        nextWait = transformScalerOnAnim[i].delayAfterOut;
                    }
                }
            }
            // Example: an entry with delayAfterOut 0.5 stops matching; about 0.5 s of frame time
            // is counted down before baseTransformation starts.
            if (!validStateName && baseTransformation != lastTransformation)
            {
                if (nextWait <= 0)
                {
                    transformScaler.StartTransformation(baseTransformation);
                    lastTransformation = baseTransformation;
                }
                else
                    nextWait -= Time.deltaTime;
            }


        }

    }

    private void NextControlledBehavior()
    {
        if (!attachToFirstDisponible)
        {
            // While nothing is attached this runs every frame, keeping toActivateOnAttach off.
            if (attachedTo == null || !attachedTo.enabled || !attachedTo.gameObject.activeInHierarchy)
                DetachFrom();
            if (nextControlled)
            {
                if (attachedTo == null || !attachedTo.enabled || !attachedTo.gameObject.activeInHierarchy)
                {
                    AttachTo(nextControlled);
                }
            }
        }
    }
    void AutoAttachBehavior()
    {
        if (attachToFirstDisponible)
        {
            if (attachedTo == null)
            {
                // Waiting controllable controllers take priority over spawned players; the first
                // non-null one wins.
                for (int i = 0; i < PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Count; i++)
                {
                    if (PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i])
                    {
                        AttachTo(PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i]);
                        break;
                    }
                }

                if (attachedTo == null)
                {
                    // Fallback: the first spawned player whose GetIsControlled is true.
                    for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
                    {
                        if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].GetIsControlled())
                        {
                            AttachTo(PlayerNetSpawner.SpawnedPlayers[i]);
                            break;
                        }
                    }
                }
            }
            else if (!attachedTo.enabled || !attachedTo.gameObject.activeInHierarchy)
                DetachFrom();

        }
    }

    /// <summary>
    /// Manual-mode entry: attaches right away and, for a controllable controller whose
    /// ControllableEnemy names a controlled object, queues that object's controller as
    /// nextControlled.
    /// </summary>
    public void AttachToController(Custom2DController controller)
    {
        if (controller)
        {
            if (controller.GetIsControllable())
            {
                var controllable = controller.GetComponent<ControllableEnemy>();
                if (controllable && controllable.controlledGameObject)
                {
                    nextControlled = controllable.controlledGameObject.GetComponent<Custom2DController>();
                }
            }
            AttachTo(controller);
		}
    }

    void AttachTo(Custom2DController controller)
    {
        attachedTo = controller;
        BoneFollowerAttach(controller);
        toActivateOnAttach.SetActive(true);
        nextWait = 0;
    }
    void DetachFrom()
    {
        attachedTo = null;
        BoneFollowerAttach(null);
        toActivateOnAttach.SetActive(false);
    }

    /// <summary>
    /// Points the BoneFollower at the controller's customAnimator, or clears it for null; without a
    /// BoneFollower nothing happens.
    /// </summary>
    void BoneFollowerAttach(Custom2DController controller)
    {
        if (boneFollower)
        {
            if (controller == null)
            {
                boneFollower.CustomAnimator = null;
            }
            else
            {
                boneFollower.CustomAnimator = controller.customAnimator;

            }
        }
    }
}
