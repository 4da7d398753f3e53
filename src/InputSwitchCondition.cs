/*
 * Shows an input glyph while players stand in its trigger and turns the switch on when one of them
 * performs the configured action. Trigger enter, repeated each physics step through
 * OnTriggerStay2D, adds qualifying controllers to a shared set and can disable that action on
 * their input handler. It then starts a single CheckControllerInput coroutine, guarded by
 * waitingForInput. The coroutine polls each fixed update until the set empties or the switch is
 * on, and then clears the glyph. RemovePlayer is the shared exit path for leaving, dying, turning
 * invisible and the cooldown; it re-enables the action when disableNeededInput is set.
 */
using Magic.Helpers;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Target axis value handed to the input handler; InputSwitchCondition passes it only when
/// isAxisInput is set.
/// </summary>
[Serializable]
public class AxisInputParameters
{
  [Tooltip("Exemple : for horizontal axis, 1 is right and -1 is left")]
  public float neededValue;

  public AxisInputParameters(float value)
  {
    this.neededValue = value;
  }
}

/// <summary>
/// Need a player to show a input and press it to trigger the event
/// </summary>
public class InputSwitchCondition : SwitchCondition
{
  [ActionIdProperty(typeof(RewiredActions))]
  public int actionNeeded;
  public bool isAxisInput;
  public InputVisual.GlyphEntry.GlyphType glyphType;

  [ShowOnCondition("isAxisInput", false)]
  public AxisInputParameters axisParam;

  public Transform UIButtonHolder;

  /// <summary>
  /// Seconds during which new players are refused after a press. It is used only when
  /// onlyActivateFirstTime is false and the value is above zero.
  /// </summary>
  [ShowOnCondition("onlyActivateFirstTime", true)]
  public float globalCooldown = 0;

  [Space]
  public CollisionOptions collisionOptions;

  [Space]
  public bool debug = false;

  public bool onlyActivateFirstTime = true;
  public bool disableNeededInput = true;
  private readonly HashSet<Custom2DController> controllers = new HashSet<Custom2DController>();

  private SpriteRenderer inputRenderer;
  private TextMesh textRenderer;

  /// <summary>
  /// Keeps a second CheckControllerInput from starting while one runs; the coroutine sets it on
  /// entry and clears it on exit.
  /// </summary>
  private bool waitingForInput = false;

  private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
  private InputAction action;
  /// <summary>
  /// Set by StartGlobalCoolDown; while true, OnTriggerEnter2D refuses every contact.
  /// </summary>
  private bool locked;

  public void OnEnable()
  {
    EventManager.AddListener(CustomMessage.PlayerUnspawned, this.OnPlayerDeath);
    // Controllers still in the set after a reactivation get a fresh polling loop here.
    if (!this.waitingForInput && this.controllers.Count > 0)
    {
      StartCoroutine(this.CheckControllerInput());
    }
  }

  public void OnDisable()
  {
    EventManager.RemoveListener(CustomMessage.PlayerUnspawned, this.OnPlayerDeath);
    // Coroutines keep running when only this component is disabled but stop when the GameObject is
    // deactivated. The flag is therefore reset only in the second case, which lets OnEnable start
    // a new loop.
    if (!this.gameObject.activeInHierarchy)
    {
      this.waitingForInput = false;
    }
  }

  public void Start()
  {
    // Resolves the Rewired action from its id; polling, disabling and restoring the input all use
    // it.
    this.action = ReInput.mapping.GetAction(this.actionNeeded);

    if (this.UIButtonHolder)
    {
      GameObject go = UnityEngine.Object.Instantiate(PlayerUI.GetPlayerUI().UIButtonControl, UIButtonHolder);
      MagicGameObject.ChangeGlobalScaleTo(this.UIButtonHolder, Vector3.one);
      go.transform.localPosition = Vector3.zero;
      go.transform.localScale = Vector3.one;
      this.inputRenderer = go.GetComponent<SpriteRenderer>();
    }

    // The text overlay is created once, only when a glyph sprite renderer exists, and as that
    // renderer's child.
    if (this.textRenderer == null && this.inputRenderer && PlayerUI.GetPlayerUI().inputText)
    {
      GameObject go = UnityEngine.Object.Instantiate(PlayerUI.GetPlayerUI().inputText, this.inputRenderer.transform);
      go.transform.localPosition = Vector3.zero;
      this.textRenderer = go.GetComponent<TextMesh>();
    }
  }

  public void OnTriggerStay2D(Collider2D other)
  {
    // Re-running the enter logic each physics step picks up a player already inside once the lock
    // or the one-shot state stops blocking. The Contains check keeps that player from being added
    // twice.
    this.OnTriggerEnter2D(other);
  }

  public void OnTriggerEnter2D(Collider2D other)
  {
    // Rejects contacts while disabled, during the cooldown lock, when the collider fails the
    // collision options, or when the switch is already on and may fire only once.
    if (!this.enabled || (onlyActivateFirstTime && this.LastStatus) || !this.collisionOptions.CheckOptions(other) || this.locked)
      return;

    var controller = other.gameObject.GetComponentInParent<Custom2DController>();
    if (controller != null && controller.inputHandler && !(this.controllers.Contains(controller)))
    {
      if (this.disableNeededInput && controller != null && controller.inputHandler != null)
      {
        // The action stays disabled at the high level on this handler until RemovePlayer or the
        // end of one-shot polling sets it back to none.
        controller.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.high);
      }
      this.controllers.Add(controller);
      if (!this.waitingForInput)
      {
        StartCoroutine(this.CheckControllerInput());
      }
    }
  }

  public void OnTriggerExit2D(Collider2D other)
  {
    var controller = other.gameObject.GetComponentInParent<Custom2DController>();

    this.RemovePlayer(controller);
  }

  private IEnumerator CheckControllerInput()
  {
    this.waitingForInput = true;
    // The glyph comes from whichever controller the set enumerates first, even with several
    // players inside.
    InputVisual.GetGlyph(this.glyph, controllers.First().PlayerInput, this.actionNeeded, this.isAxisInput, this.glyphType);
    InputVisual.ChangeSpriteAndSize(this.glyph, this.inputRenderer, this.textRenderer);

    while (this.controllers.Count > 0 && !LastStatus)
    {
      // Invisible controllers go through RemovePlayer so their input is restored; RemoveWhere then
      // also drops destroyed entries, which RemovePlayer skips.
      foreach (var invisible in this.controllers.Where(c => c != null && c.Invisible).ToList())
      {
        this.RemovePlayer(invisible);
      }
      this.controllers.RemoveWhere(controller => controller == null || controller.Invisible);

      foreach (var controller in this.controllers)
      {
        // The axis target is passed only for axis actions; button actions get null.
        if (controller.inputHandler.IsInputConditionRespected(action, this.isAxisInput ? this.axisParam : null))
        {
          this.OnConditionChanged(true, !this.onlyActivateFirstTime, controller.gameObject);

          if (this.onlyActivateFirstTime)
          {
            break;
          }
          else if (this.globalCooldown > 0)
          {
            this.StartCoroutine(this.StartGlobalCoolDown(this.globalCooldown));
            // Walks a copy because RemovePlayer mutates the set. Emptying it also ends the while
            // loop, and players still inside are not re-added until the lock expires.
            foreach (var controllerToRemove in new HashSet<Custom2DController>(this.controllers))
            {
              this.RemovePlayer(controllerToRemove);
            }
            break;
          }
        }
      }
      yield return new WaitForFixedUpdate();
    }

    // Only one-shot mode restores the action here for the controllers still in the set.
    if (this.onlyActivateFirstTime && this.disableNeededInput)
    {
      foreach (var controller in this.controllers)
      {
        controller.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.none);
      }
    }

    if (this.textRenderer)
    {
      this.textRenderer.text = string.Empty;
    }
    if (this.inputRenderer)
    {
      this.inputRenderer.sprite = null;
    }
    this.waitingForInput = false;
  }

  private void OnPlayerDeath(object obj)
  {
    // A payload that is not a controller casts to null, which RemovePlayer ignores.
    var controller = obj as Custom2DController;
    this.RemovePlayer(controller);
  }

  private void RemovePlayer(Custom2DController controller)
  {
    // Ignores null and untracked controllers, so repeated or stray calls do nothing.
    if (controller != null && this.controllers.Contains(controller))
    {
      if (this.debug)
      {
        MagicDebug.DebugLog($"Input condition : Remove controller : {controller.gameObject}");
      }
      if (this.disableNeededInput)
      {
        controller.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.none);
      }
      this.controllers.Remove(controller);
    }
  }

  private IEnumerator StartGlobalCoolDown(float timer)
  {
    this.locked = true;
    // Counts down by frame time; for example, a 2-second cooldown at 60 fps clears after about 120
    // frames.
    while (timer > 0)
    {
      timer -= Time.deltaTime;
      yield return null;
    }
    this.locked = false;
  }
}
