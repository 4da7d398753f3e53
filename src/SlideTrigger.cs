/*
 * Puts controllers that can slide into slide mode while they are inside the volume, and ends it on
 * exit or when disabled. controllerList records which controllers this trigger has put into slide.
 * SetPlayerSlide sends new parameters only to controllers that are not yet listed or not currently
 * sliding, so the per-step Stay calls do not resend them. Event listeners reapply the slide after
 * a player transform and drop a controller that left the slide. Update removes destroyed entries
 * and keeps playersIn equal to whether the list is non-empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Carries this trigger's inspector values into SetSlide.
/// </summary>
public class SlideTriggerParam
{
    public float forceRight;
    public float forceLeft;
    public bool alwaysLeftForce;
    public bool alwaysRightForce;
    public float speedConservation;
    public float gravityRatio;
}

public class SlideTrigger : MonoBehaviour
{

    public float forceRight = 1;
    public float forceLeft = 1;
    public bool alwaysLeftForce = false;
    public bool alwaysRightForce = false;
    public float speedConserv = 0.1f;
    public float gravityRatio = 1f;
    private bool playersIn = false;
    private readonly List<Custom2DController> controllerList = new List<Custom2DController>();

    void Update()
    {
        for (int i = 0; i < controllerList.Count; i++)
        {
            // Unity's null check also catches destroyed controllers. Stepping i back keeps the
            // next element from being skipped.
            if (controllerList[i] == null)
            {
                controllerList.RemoveAt(i);
                i--;
            }
        }

        if (playersIn)
        {
            if (controllerList.Count <= 0)
            {
                playersIn = false;
            }
        }
        else
        {
            if (controllerList.Count > 0)
            {
                playersIn = true;
            }
        }
    }

    /// <summary>
    /// Forwarding to Stay handles first contact in the same step.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll)
    {
        OnTriggerStay2D(coll);
    }

    void OnTriggerStay2D(Collider2D coll)
    {
        Custom2DController cc = coll.gameObject.GetComponentInParent<Custom2DController>();

        if (cc)
        {
            SetPlayerSlide(cc);
        }
    }

    void SetPlayerSlide(Custom2DController controller)
    {
        bool canSlide = controller.CanGoToSlide();

        if (canSlide)
        {
            // A listed controller that stopped sliding while still inside gets the slide applied
            // again.
            bool notInsideAlready = !controller.Slide;
            if (!controllerList.Contains(controller))
            {
                notInsideAlready = true;
                controllerList.Add(controller);
            }

            if (notInsideAlready)
            {
                SlideTriggerParam param = new SlideTriggerParam();
                param.alwaysLeftForce = alwaysLeftForce;
                param.alwaysRightForce = alwaysRightForce;
                param.forceRight = forceRight;
                param.forceLeft = forceLeft;
                param.speedConservation = speedConserv;
                param.gravityRatio = gravityRatio;

                controller.SetSlide(true, param);
            }
        }
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        Custom2DController cc = coll.gameObject.GetComponentInParent<Custom2DController>();

        if (cc)
        {
            // Remove returns false for controllers not in the list, so only controllers this
            // trigger registered receive SetSlide(false).
            if (controllerList.Remove(cc))
            {
                cc.SetSlide(false, null);
            }
        }
    }


    /// <summary>
    /// Ends the slide for every listed controller before clearing the list, and detaches the
    /// listeners added in OnEnable.
    /// </summary>
    void OnDisable()
    {
        foreach (var controller in controllerList)
        {
            controller.SetSlide(false, null);
        }
        controllerList.Clear();

        if (playersIn)
        {
            playersIn = false;
        }
        
        EventManager.RemoveListener(CustomMessage.PlayerLeaveSlide, PlayerLeaveSlide);
        EventManager.RemoveListener(CustomMessage.PlayerTransform, PlayerTransform);
    }

    void OnEnable()
    {
        EventManager.AddListener(CustomMessage.PlayerTransform, PlayerTransform);
        EventManager.AddListener(CustomMessage.PlayerLeaveSlide, PlayerLeaveSlide);
    }

    private void PlayerTransform(object obj)
    {
        ChangeController changeController = null;
        if (obj is ChangeController)
        {
            changeController = (ChangeController)obj;
        }

        if (changeController != null)
        {
            // Only acts if the new controller is already listed.
            if (controllerList.Contains(changeController.to))
            {
                SetPlayerSlide(changeController.to);
            }
        }
    }

    /// <summary>
    /// Drops the controller without calling SetSlide(false). If it can still slide, the next Stay
    /// call re-adds it and applies the slide again.
    /// </summary>
    private void PlayerLeaveSlide(object obj)
    {
        if (obj is Custom2DController)
        {
            var pc = (Custom2DController)obj;

            controllerList.Remove(pc);
        }
    }
}
