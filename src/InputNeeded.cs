/*
 * Turns a trigger area into an input prompt. Qualifying controllers that enter are recorded, and
 * the configured action's input type is marked disabled at the high level for them. While anyone
 * eligible is inside, Update fades an input glyph in, and the first of them whose input reads true
 * at that level fires toRunOnPress. After a press the collider is switched off for cooldown
 * seconds and a non-axis press is cleared. One frame later, every recorded controller gets its
 * disabled state and input value reset and the list is emptied. Leaving the zone, dying, or
 * disabling the component also puts the input back to none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Rewired;
using UnityEngine;

// InputNeeded represents a zone where the player needs to perform an input to continue or activate something (e.g a lever).
public class InputNeeded : MonoBehaviour {
    [Tooltip("Make it interactible only once.")] public bool onlyWorkOnce = true;

    [Rewired.ActionIdProperty(typeof(RewiredActions))]
    public int actionNeeded; // Action input needed.

    public float cooldown = 1f; // Time between the moment we do the interaction and the moment it's able again.

    public GameObject inputGraphPosition;

    public bool showIcon = true;

    public bool isAxis;

    public InputVisual.GlyphEntry.GlyphType glyphType;

    /// <summary>
    /// Controllers in this list are refused on entry; Start empties it, so only entries added after
    /// Start count.
    /// </summary>
    [HideInInspector, NonSerialized] public List<Custom2DController> exceptions = new List<Custom2DController>();

    public Action<Custom2DController> toRunOnPress; // Func to run when any player perform the input.

    public Action<Custom2DController> toRunOnPlayerNear; // Func to run when player is near.

    public Action<Custom2DController> toRunOnPlayerLeave; // Func to run when player leave.

    public bool onlyWorkWithControlledNPC; // Work with NPC which we control.

    public bool onlyWorkWithPlayer; // Work ONLY with Player.

    public bool workWithTransformation;

    private Collider2D myCol;

    private List<Custom2DController> currentPlayersInZone = new List<Custom2DController>();

    /// <summary>
    /// Seconds left before the zone can fire again; Update counts it down and, at zero or below,
    /// sets shouldRun and turns the collider back on.
    /// </summary>
    private float nextReactivate = 0f; // Cooldown.

    private GameObject buttonDisplay;

    private InputType inputType;

    private InputAction action;

    /// <summary>
    /// False from a press until the cooldown ends; while false, the trigger callbacks and the input
    /// checks in Update do nothing.
    /// </summary>
    private bool shouldRun = true;

    /// <summary>
    /// True while the glyph is faded out or fading out; fades start only when this flips, so the
    /// alpha coroutine is not restarted every frame.
    /// </summary>
    private bool clean;

    private readonly InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

    private TextMesh text;

    private SpriteRenderer img;

    private Coroutine alphaRun;

    private void Start() { // At start, get collider and assign variables.
        myCol = GetComponent<Collider2D>();

        if (showIcon) {
            buttonDisplay = InputVisual.InitInputGlyph(inputGraphPosition);
        }

        exceptions.Clear();

        // The Rewired action is resolved once here so its input type is ready for the trigger
        // callbacks and Update.
        action = ReInput.mapping.GetAction(actionNeeded);
        inputType = InputHandler.RewiredActionToInputType(action);
        clean = true;

        if (buttonDisplay) {
            img = buttonDisplay.GetComponentInChildren<SpriteRenderer>();
            // The glyph starts fully transparent, matching clean = true, so the first fade-in goes
            // from 0 to 1.
            img.color = new Color(img.color.r, img.color.g, img.color.b, 0);

            text = buttonDisplay.GetComponentInChildren<TextMesh>();
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
        }
    }

    private void OnTriggerEnter2D(Collider2D col) {
        if (!shouldRun || !enabled) {
            return;
        }

        var controllerComp = col.transform.GetComponentInParent<Custom2DController>();
        if (!controllerComp) {
            return;
        }

        // A non-player controller passes only when it is controlled and onlyWorkWithPlayer is off;
        // for example, a controlled NPC is refused when onlyWorkWithPlayer is set.
        if (!controllerComp.isPlayer && (onlyWorkWithPlayer || !controllerComp.isControlled)) {
            return;
        }

        if (exceptions.ContainsCustom(controllerComp)) {
            return;
        }

        if (controllerComp.isTransformation && !workWithTransformation) {
            return;
        }

        // The input is marked disabled at the high level while the controller is inside; Update
        // reads the same input with DisabledType.high to detect the press.
        controllerComp.inputHandler.SetDisabledInputValue(inputType, DisabledType.high);
        currentPlayersInZone.AddUniqueList(controllerComp);
        toRunOnPlayerNear?.Invoke(controllerComp);
    }

    private void OnTriggerExit2D(Collider2D col) {
        if (!shouldRun || !enabled) {
            return;
        }

        var controllerComp = col.transform.GetComponentInParent<Custom2DController>();
        if (!controllerComp) {
            return;
        }

        // Exit applies the same player/controlled filter but not the exception or transformation
        // checks, so any qualifying controller gets its input set back to none.
        if (!controllerComp.isPlayer && (onlyWorkWithPlayer || !controllerComp.isControlled)) {
            return;
        }

        controllerComp.inputHandler.SetDisabledInputValue(inputType, DisabledType.none);
        currentPlayersInZone.Remove(controllerComp);
        toRunOnPlayerLeave?.Invoke(controllerComp);
    }

    private void Update() { // Run when player perform the input.
        // During the cooldown nothing else runs; for example, a cooldown of 1 counts down over
        // about one second of frames before the collider is enabled again.
        if (nextReactivate > 0f || !shouldRun) {
            nextReactivate -= Time.deltaTime;
            if (nextReactivate <= 0f) {
                shouldRun = true;
                myCol.enabled = true;
            }
            return;
        }

        if (!shouldRun || !enabled) {
            return;
        }

        // A controller stays listed only if it still exists, is active and alive, and either
        // overlaps the collider or is within 50 units of the zone (2500 is 50 squared). Otherwise
        // its input is released and it is removed, and i is decremented so the element shifted
        // into slot i is still checked.
        for (var i = 0; i < currentPlayersInZone.Count; i++) { // Remove dead or inactive players.
           if (currentPlayersInZone[i] != null
                && currentPlayersInZone[i].gameObject.activeInHierarchy
                && !currentPlayersInZone[i].IsDead
                && !currentPlayersInZone[i].stateMachine.IsStateActive("Dead")
                && (myCol.CollideWith(currentPlayersInZone[i].PhysicColComp) ||
                    ((Vector2)(myCol.transform.position - currentPlayersInZone[i].transform.position)).sqrMagnitude <= 2500)) {
                continue;
            }

            if (currentPlayersInZone[i]) {
                currentPlayersInZone[i].inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.none);
            }

            currentPlayersInZone.RemoveAt(i);
            i--;
        }

        // With an action id of zero or less, no glyph is shown and no press is detected, but the
        // cleanup above still runs.
        if(actionNeeded <= 0) {
            return;
        }

        if (currentPlayersInZone.Count > 0) {
            var show = false;

            foreach (var current in currentPlayersInZone) {
                if (onlyWorkWithControlledNPC && !current.isControlled) {
                    continue;
                }

                if (onlyWorkWithPlayer && !current.isPlayer) {
                    continue;
                }

                // The glyph is refreshed at most once per frame from the first listed controller's
                // input device; it is faded out instead when the player UI always hides or
                // showIcon is off.
                if (buttonDisplay && !show) {
                    show = true;
                    
                    if (!PlayerUI.GetPlayerUI().alwaysHideUI && showIcon) {
                        InputVisual.GetGlyph(glyph, currentPlayersInZone.FirstOrDefault().PlayerInput, actionNeeded, isAxis, glyphType);
                        InputVisual.ChangeSpriteAndSize(glyph, img, text);
                        if (clean) {
                            alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10, 1);
                        }
                        clean = false;
                    } else if (!clean) {
                        alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10, 0, true);
                        clean = true;
                    }
                }

                // Only controllers that pass both filters reach this check, and the first whose
                // input reads true handles the press.
                if (!current.inputHandler.GetInputValue(inputType, DisabledType.high)) {
                    continue;
                }

                shouldRun = false;
                toRunOnPress?.Invoke(current);

                if (!clean) {
                    clean = true;
                    alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10, 0, true);
                }

                // Button inputs are set back to false so the same press is not read again; axis
                // inputs are left unchanged.
                if (!isAxis) {
                    current.inputHandler.SetInputValue(inputType, false);
                }

                // Input is restored one frame later rather than now. The collider is turned off so
                // trigger callbacks stop, and the cooldown starts. With onlyWorkOnce the component
                // disables itself, which runs OnDisable and restores input at once.
                SingletonMagic<GlobalGameplayManager>.singleton.RunAfterOneFrame(() => ReEnableInputForAllPlayers());

                myCol.enabled = false;
                nextReactivate = cooldown;
                if (onlyWorkOnce) {
                    enabled = false;
                }

                break;
            }

            return;
        }

        // No one is in the zone, so the glyph is faded out once if it is showing.
        if (clean) {
            return;
        }

        alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10, 0, true);
        clean = true;
    }

    public int GetPlayerInZoneCount() {
        return currentPlayersInZone.Count;
    }

    /// <summary>
    /// Resets both the disabled level and the input value for every listed controller, then empties
    /// the list; an exception is logged rather than thrown, so OnDisable can finish.
    /// </summary>
    public void ReEnableInputForAllPlayers() {
        try {
            var action = ReInput.mapping.GetAction(actionNeeded);
            foreach (var current in currentPlayersInZone) {
                current.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.none);
                current.inputHandler.SetInputValue(InputHandler.RewiredActionToInputType(action), false);
            }
            currentPlayersInZone.Clear();
        } catch (Exception e) {
            MagicDebug.DebugLogException(e);
        }
    }

    public void OnDisable() {
        ReEnableInputForAllPlayers();
    }
}
