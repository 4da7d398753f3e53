/*
 * A trigger zone that gives each player controller entering it an AirMoveTriggerParam. The param
 * carries the zone's horizontal and vertical force ratios, and the zone clears it on exit or when
 * it is disabled. A HashSet tracks the controllers inside. Update drops destroyed controllers and
 * keeps playersIn matching whether any remain. While enabled, the zone listens for the
 * PlayerTransform message. When the message's target controller is one this zone tracks, the
 * source controller's AirMove is copied onto it.
 */
using Magic.Helpers;
using UnityEngine;
using System.Collections.Generic;

// use this throw the controller function to let control am speed of the controller 
public class AirMoveTriggerParam
{
    public float xForceRatio;
    public float yForceRatio;
    public AirMoveTrigger trigger;
}

public class AirMoveTrigger : MonoBehaviour
{
    private bool playersIn;


    public float xForceRatio = 1f;
    public float yForceRatio = 1f;
    private readonly HashSet<PlayerControllerCustom> controllerList = new HashSet<PlayerControllerCustom>();

    void Update()
    {
        // Destroyed Unity objects compare equal to null, so they are purged before the count
        // decides playersIn.
        controllerList.RemoveWhere(ctrlr => ctrlr == null);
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

    void OnTriggerEnter2D(Collider2D coll)
    {
        PlayerControllerCustom controller = coll.gameObject.GetComponentInParent<PlayerControllerCustom>();
        if (controller)
        {
            SetPlayerAirMove(controller);
        }
    }

    private void SetPlayerAirMove(PlayerControllerCustom controller)
    {
        // A new param is assigned when the controller has none or was not yet tracked. A
        // controller that is already tracked and still holds a param keeps the one it has.
        bool valueHasChange = controller.AirMove == null;
        
        if (!controllerList.Contains(controller))
        {
            valueHasChange = true;
            controllerList.Add(controller);
        }

        if (valueHasChange)
        {
            var airMove = new AirMoveTriggerParam();
            airMove.xForceRatio = xForceRatio;
            airMove.yForceRatio = yForceRatio;
            airMove.trigger = this;
            controller.AirMove = airMove;
        }
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        PlayerControllerCustom controller = coll.gameObject.GetComponentInParent<PlayerControllerCustom>();
        if (controller)
        {
            // Remove returns false for a controller that is not in the set, so only controllers
            // this zone tracked get their AirMove cleared.
            if (controllerList.Remove(controller))
            {
                controller.AirMove = null;
            }
        }
    }

    void OnDisable()
    {
        foreach (PlayerControllerCustom ctrlr in controllerList)
        {
            ctrlr.AirMove = null;
        }
        controllerList.Clear();
        if (playersIn)
        {
            playersIn = false;
        }
        EventManager.RemoveListener(CustomMessage.PlayerTransform, PlayerTransform);
    }

    private void OnEnable()
    {
        EventManager.AddListener(CustomMessage.PlayerTransform, PlayerTransform);
    }

    /// <summary>
    /// The payload is an untyped object; anything other than a ChangeController leaves
    /// changeController null, and the handler then does nothing.
    /// </summary>
    private void PlayerTransform(object obj)
    {
        ChangeController changeController = null;
        if (obj is ChangeController)
        {
            changeController = (ChangeController) obj;
        }

        if (changeController != null && controllerList.Contains(changeController.to))
        {
            changeController.to.AirMove = changeController.from.AirMove;
        }
    }
}
