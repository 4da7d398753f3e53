/*
 * An item that rides on a player's skeleton through a BoneFollower, is picked up through an
 * InputNeeded press, and is used with a mapped Rewired action. OnInputDone attaches the item to
 * the player who pressed. While the item is held, Update reads the holder's action to call
 * StartUse, which plays an animation, enables objects, raises OnUseHoldable and spawns an fx;
 * EndUse ends the use by timer or near the end of the animation. CheckDeath hides the item when
 * its holder is gone and moves it to a live player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Rewired;
using Spine.Unity;
using UnityEngine;

public class Holdable : MonoBehaviour, IFxReferences
{
    /// <summary>
    /// Raised from StartUse on every use; subscribers add their handlers to it.
    /// </summary>
    public Action OnUseHoldable { get; set; }

    /// <summary>
    /// True while the item is held; SetIsHoldable keeps it the inverse of being free to grab.
    /// </summary>
    public bool Hold { get; set; }

    [Header("Links")]
    public InputNeeded inputNeeded;

    public BoneFollower boneF;

    public Animator animator;

    public GameObject toHide;

    [Header("Input")]
    [Rewired.ActionIdProperty(typeof(RewiredActions))]
    public int inputToMakeAction;

    public GameObject[] toEnableOnUse;

    [Magic.Helpers.FxName]
    public string fxOnUse;

    public float useDuration = 1f;

    public Vector2 offsetOnUse = new Vector2(0f, 10f);

    public Vector3 fxOnUseOffset = Vector3.back * 5f;

    public bool fxFollowHoldable = true;

    public bool flipFxOnUse = true;

    public bool endUseAtEndOfAnim = true;

    [Header("Graphic")]
    public string toPlayOnUse;

    public string toPlayIdle;

    public string waitToBeGrabbedAnim;

    public Vector2 baseOffset = new Vector2(0f, 2f);

    [Magic.Helpers.FxName]
    public string fxOnTeleport;

    [Header("Steal / Get")]
    public bool canBeStolen;

    public bool autoGetFirstPlayer;

    /// <summary>
    /// The current holder; it is null while the item waits to be grabbed.
    /// </summary>
    private Custom2DController targetContr;

    private bool isUsing;

    private Rewired.InputAction action;

    private InputType inputType;

    private float useEndsIn;

    /// <summary>
    /// False while the item is hidden; Update starts and times uses only while this is true.
    /// </summary>
    private bool canUse;

    private const float minTimeBetweenControl = 1f;

    /// <summary>
    /// SetController resets this value, and Update allows a use only after more than one second.
    /// </summary>
    private float timeSinceLastChangeController;

    public List<string> FxReferences
    {
        get
        {
            return new List<string>
            {
                fxOnTeleport,
                fxOnUse
            };
        }
    }

    private void OnEnable()
    {
        // With autoGetFirstPlayer the item starts held with no holder, so the first CheckDeath in
        // Update hands it to a live player.
        SetIsHoldable(!autoGetFirstPlayer);
        EndUse(true);
        Show();
        if (inputNeeded)
        {
            inputNeeded.toRunOnPress += new Action<Custom2DController>(OnInputDone);
        }
    }

    private void Start()
    {
        // The action id is resolved once into an InputType, which is used to disable and read that
        // action on the holder.
        action = ReInput.mapping.GetAction(inputToMakeAction);
        inputType = InputHandler.RewiredActionToInputType(action, false);
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }

    private void OnDisable()
    {
        if (inputNeeded)
        {
            inputNeeded.toRunOnPress -= new Action<Custom2DController>(OnInputDone);
        }
    }

    private void Hide()
    {
        if (toHide)
        {
            toHide.SetActive(false);
        }
        canUse = false;
    }

    private void Show()
    {
        if (toHide)
        {
            toHide.SetActive(true);
        }
        canUse = true;
    }

    private void OnInputDone(Custom2DController controller)
    {
        SetController(controller);
        // The press is cleared on the new holder's input handler right after the pick-up.
        controller.inputHandler.SetInputValue(inputType, false);
        SetIsHoldable(false);
        if (animator)
        {
            animator.Play(toPlayIdle);
        }
    }

    private void SetController(Custom2DController controller)
    {
        targetContr = controller;
        boneF.CustomAnimator = controller.customAnimator;
        Show();
        // The exception list is reset so that it holds only the new holder.
        inputNeeded.exceptions.Clear();
        inputNeeded.exceptions.Add(controller);
        timeSinceLastChangeController = 0f;
        FxSpawner.SpawnFx(fxOnTeleport, controller, true);
        if (animator)
        {
            animator.Play(toPlayIdle);
        }
    }

    private void SetIsHoldable(bool isH)
    {
        Hold = !isH;
        // The grab prompt stays active while the item is free, or while it is held when
        // canBeStolen is set, so another press can take it over.
        inputNeeded.enabled = (canBeStolen || isH);
        boneF.offset = baseOffset;
        inputNeeded.showIcon = isH;
        if (isH)
        {
            targetContr = null;
            boneF.CustomAnimator = null;
            if (animator)
            {
                animator.Play(waitToBeGrabbedAnim);
            }
        }
    }

    private void Update()
    {
        // While paused nothing runs, including CheckDeath and the control timer.
        if (PauseManager.IsTimePaused || PlayerUI.IsPauseMenuShown)
        {
            return;
        }
        if (Hold && targetContr && canUse)
        {
            if (isUsing)
            {
                useEndsIn -= Time.deltaTime;
                // A use ends when its timer runs out or, with endUseAtEndOfAnim, once the state on
                // layer 0 reaches 95% of its length.
                if (useEndsIn <= 0f || (endUseAtEndOfAnim && animator && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.95f))
                {
                    EndUse(false);
                }
            }
            else if (timeSinceLastChangeController > 1f && !targetContr.isTransformation && !targetContr.stateMachine.IsStateActive("PowerUp") && !targetContr.IsAnimatorStateWithTagActive("Uturn"))
            {
                // The holder's action is marked disabled at the low level if it is not already,
                // and it is then read at that level to start a use.
                if (!targetContr.inputHandler.GetDisabledInputValue(inputType, DisabledType.low))
                {
                    targetContr.inputHandler.SetDisabledInputValue(inputType, DisabledType.low);
                }
                if (targetContr.inputHandler.GetInputValue(inputType, DisabledType.low))
                {
                    StartUse();
                }
            }
        }
        CheckDeath();
        timeSinceLastChangeController += Time.deltaTime;
    }

    private void CheckDeath()
    {
        if (!Hold)
        {
            return;
        }
        // The holder counts as gone when it is destroyed, disabled, dead or inactive in the
        // hierarchy.
        if (!targetContr || !targetContr.enabled || targetContr.IsDead || !targetContr.gameObject.activeInHierarchy)
        {
            if (isUsing)
            {
                EndUse(false);
            }
            if (canUse)
            {
                Hide();
            }
            // Each live player is passed to SetController in turn, so the last live one in the
            // list ends up holding the item; SetController also calls Show.
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                if (PlayerNetSpawner.SpawnedPlayers[i] && !PlayerNetSpawner.SpawnedPlayers[i].IsDead)
                {
                    SetController(PlayerNetSpawner.SpawnedPlayers[i]);
                }
            }
        }
        else if (targetContr && targetContr.enabled && !targetContr.IsDead && targetContr.gameObject.activeInHierarchy && !canUse)
        {
            Show();
        }
    }

    private void StartUse()
    {
        if (animator)
        {
            animator.Play(toPlayOnUse);
        }
        isUsing = true;
        useEndsIn = useDuration;
        for (int i = 0; i < toEnableOnUse.Length; i++)
        {
            if (toEnableOnUse[i])
            {
                toEnableOnUse[i].SetActive(true);
            }
        }
        if (OnUseHoldable != null)
        {
            OnUseHoldable();
        }
        Vector3 fxOffset = fxOnUseOffset;
        // The fx offset is mirrored to match the item's facing: (2, 0, -5) with a negative x scale
        // becomes (-2, 0, -5).
        fxOffset.x *= Mathf.Sign(base.transform.localScale.x);
        GameObject useFx = FxSpawner.SpawnFx(fxOnUse, base.transform.position + fxOffset, default(Quaternion), true);
        if (useFx)
        {
            if (fxFollowHoldable)
            {
                useFx.transform.parent = base.transform;
            }
            if (flipFxOnUse && Mathf.Sign(useFx.transform.localScale.x) != Mathf.Sign(base.transform.localScale.x))
            {
                useFx.transform.localScale = new Vector3(useFx.transform.localScale.x * -1f, useFx.transform.localScale.y, useFx.transform.localScale.z);
            }
        }
        // Skeleton flip is ignored during a use, and EndUse turns it back on.
        boneF.followSkeletonFlip = false;
        base.StartCoroutine(ChangeOffsetDuringTime(offsetOnUse, 1f));
    }

    private void EndUse(bool skipAnim = false)
    {
        isUsing = false;
        base.StartCoroutine(ChangeOffsetDuringTime(baseOffset, 1f));
        useEndsIn = 0f;
        for (int i = 0; i < toEnableOnUse.Length; i++)
        {
            if (toEnableOnUse[i])
            {
                toEnableOnUse[i].SetActive(false);
            }
        }
        boneF.followSkeletonFlip = true;
    }

    /// <summary>
    /// Moves boneF.offset from its current value to desiredOffset over time seconds, then sets it
    /// exactly; halfway through, the offset is at the midpoint.
    /// </summary>
    private IEnumerator ChangeOffsetDuringTime(Vector2 desiredOffset, float time = 1f)
    {
        if (!boneF)
        {
            yield break;
        }
        Vector3 initialOffset = boneF.offset;
        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            boneF.offset = Vector2.Lerp(initialOffset, desiredOffset, t / time);
            yield return null;
        }
        boneF.offset = desiredOffset;
        yield break;
    }
}
