/*
 * Keeps one character's input state and answers queries about it, picking for each query where the
 * value comes from. FixedUpdate polls the four axes into the shared record, on every handler
 * offline and only on the owner's online. A button query through GetInputValue first checks that
 * input's disable level, then reads the record for a remote PvP view or an AI, or else polls the
 * Rewired player and stores most results back. SetInputValue writes the record directly and
 * ResetAllInput clears it. IsInputConditionRespected polls Rewired directly, skipping the record
 * and disable levels.
 */
using UnityEngine;
using Rewired;
using System;
using System.Collections.Generic;


/// <summary>
/// Serializable holder for one Rewired action id, tied by the attribute to the constants in
/// RewiredActions; such an id is what the int overloads of GetInputValue, IsInputConditionRespected
/// and IsAxisInput take.
/// </summary>
[Serializable]
public class RewiredInput
{
    [ActionIdProperty(typeof(RewiredActions))]
    public int inputId;
}

public class InputHandler : MonoBehaviour
{
    /// <summary>
    /// Character this handler serves; local polling reads its PlayerInput, and the ownership and AI
    /// checks read its MyPhotonView and AI flag.
    /// </summary>
    public Custom2DController controller;
    /// <summary>
    /// Current value of every input, whatever its source: UpdateInputs writes the axes, local
    /// polling writes most buttons as it reads them, and SetInputValue writes any input, which is
    /// how values reach the record for remote-view and AI reads.
    /// </summary>
    internal InputData data;
    /// <summary>
    /// Per-input disable level; a query treats an input as disabled when its level is above the
    /// level the query passes, while UpdateInputs zeroes an axis whose level is above zero as an
    /// integer.
    /// </summary>
    internal DisabledInputs disabledInput;

    /// <summary>
    /// While true, every change-player query on the local polling path reports true, whatever the
    /// button is doing.
    /// </summary>
    public bool switchShake = false;

    const float SWITCH_SHAKE_EVERY = 0.25f;

    InputType[] allInputTypes;
    /// <summary>
    /// Filled from Enum.GetValues on first read and cached; ResetAllInput walks it, so assigning a
    /// different array changes which inputs a reset touches.
    /// </summary>
    InputType[] AllInputTypes { get { if (allInputTypes == null) allInputTypes = (InputType[])Enum.GetValues(typeof(InputType)); return allInputTypes; } set => allInputTypes = value; }

    /// <summary>
    /// Static, so one flag silences every handler: axis reads return 0 and locally polled buttons
    /// return false, but button reads served from the record for remote views and AI do not check
    /// it.
    /// </summary>
    public static bool noInput = false;

	/// <summary>
	/// Swaps in a fresh instance, so every input returns to the levels a new DisabledInputs holds
	/// instead of being cleared one by one.
	/// </summary>
	public void ResetAllDisabledInput()
	{
		//remove all disabled input
		disabledInput = new DisabledInputs();
	}

    /// <summary>
    /// Writes an axis value into the record; a non-axis type matches no case and is ignored, which
    /// ResetAllInput relies on.
    /// </summary>
    public void SetInputValue(InputType inputData, float value)
    {
        switch (inputData)
        {
            case InputType.horizontal: data.horizontal = value; break;
            case InputType.vertical: data.vertical = value; break;
            case InputType.dash: data.dash = value; break;
            case InputType.verticalDash: data.verticalDash = value; break;
        }
    }
    /// <summary>
    /// Writes a button value into the record; axis types match no case and are ignored.
    /// </summary>
    public void SetInputValue(InputType inputData, bool value)
    {
        switch (inputData)
        {
            case InputType.attack: data.attack = value; break;
            case InputType.heavyAttack: data.heavyAttack = value; break;
            case InputType.heavyAttackHold: data.heavyAttackHold = value; break;
            case InputType.grab: data.grab = value; break;
            case InputType.grabHold: data.grabHold = value; break;
            case InputType.jump: data.jump = value; break;
            case InputType.jumpHold: data.jumpHold = value; break;
            case InputType.powerUp: data.powerUp = value; break;
            case InputType.powerUpHold: data.powerUpHold = value; break;
            case InputType.powerUpDoubleInput1: data.powerUpDoubleInput1 = value; break;
            case InputType.powerUpDoubleInput1Hold: data.powerUpDoubleInput1Hold = value; break;
            case InputType.powerUpDoubleInput2: data.powerUpDoubleInput2 = value; break;
            case InputType.powerUpDoubleInput2Hold: data.powerUpDoubleInput2Hold = value; break;
            case InputType.dashButton: data.dashButton = value; break;
            case InputType.select: data.select = value; break;
            case InputType.start: data.start = value; break;
            case InputType.specialAttack: data.specialAttack = value; break;
            case InputType.specialAttackHold: data.specialAttackHold = value; break;
            case InputType.controlledAction: data.controlledAction = value; break;
            case InputType.controlledActionHold: data.controlledActionHold = value; break;
            case InputType.changePlayer:
                // Setting the plain change-player press also sets its short-press value, so one
                // write answers both queries.
                data.changePlayer = value;
                data.changePlayerShortPress = value;
                break;
            case InputType.changePlayerShortPress: data.changePlayerShortPress = value; break;
            case InputType.changePlayerLongPress: data.changePlayerLongPress = value; break;
            case InputType.changePlayerLeft: data.changePlayerLeft = value; break;
            case InputType.changePlayerLeftShortPress: data.changePlayerLeftShortPress = value; break;
            case InputType.changePlayerLeftLongPress: data.changePlayerLeftLongPress = value; break;
            case InputType.jumpRelease: data.jumpRelease = value; break;

            case InputType.prototypeActionA: data.prototypeActionA = value; break;
            case InputType.prototypeActionAHold: data.prototypeActionAHold = value; break;
            case InputType.prototypeActionB: data.prototypeActionB = value; break;
            case InputType.prototypeActionBHold: data.prototypeActionBHold = value; break;
        }
    }

    /// <summary>
    /// Sets the disable level for one input; it takes effect on the next query, and for the four
    /// axes also on the next UpdateInputs pass. Types with no case are ignored.
    /// </summary>
    public void SetDisabledInputValue(InputType inputData, DisabledType value)
    {
        switch (inputData)
        {
            case InputType.horizontal: disabledInput.horizontal = value; break;
            case InputType.vertical: disabledInput.vertical = value; break;
            case InputType.dash: disabledInput.dash = value; break;
            case InputType.verticalDash: disabledInput.verticalDash = value; break;
            case InputType.dashButton: disabledInput.dashButton = value; break;
            case InputType.attack: disabledInput.attack = value; break;
            case InputType.heavyAttack: disabledInput.heavyAttack = value; break;
            case InputType.heavyAttackHold: disabledInput.heavyAttackHold = value; break;
            case InputType.grab: disabledInput.grab = value; break;
            case InputType.grabHold: disabledInput.grabHold = value; break;
            case InputType.jump: disabledInput.jump = value; break;
            case InputType.jumpHold: disabledInput.jumpHold = value; break;
            case InputType.powerUp: disabledInput.powerUp = value; break;
            case InputType.powerUpHold: disabledInput.powerUpHold = value; break;
            case InputType.powerUpDoubleInput1: disabledInput.powerUpDoubleInput1 = value; break;
            case InputType.powerUpDoubleInput1Hold: disabledInput.powerUpDoubleInput1Hold = value; break;
            case InputType.powerUpDoubleInput2: disabledInput.powerUpDoubleInput2 = value; break;
            case InputType.powerUpDoubleInput2Hold: disabledInput.powerUpDoubleInput2Hold = value; break;
            case InputType.select: disabledInput.select = value; break;
            case InputType.start: disabledInput.start = value; break;
            case InputType.specialAttack: disabledInput.specialAttack = value; break;
            case InputType.specialAttackHold: disabledInput.specialAttackHold = value; break;
            case InputType.controlledAction: disabledInput.controlledAction = value; break;
            case InputType.controlledActionHold: disabledInput.controlledActionHold = value; break;
            case InputType.changePlayer: disabledInput.changePlayer = value; break;
            case InputType.changePlayerShortPress: disabledInput.changePlayerShortPress = value; break;
            case InputType.changePlayerLongPress: disabledInput.changePlayerLongPress = value; break;
            case InputType.changePlayerLeft: disabledInput.changePlayerLeft = value; break;
            case InputType.changePlayerLeftShortPress: disabledInput.changePlayerLeftShortPress = value; break;
            case InputType.changePlayerLeftLongPress: disabledInput.changePlayerLeftLongPress = value; break;
            case InputType.jumpRelease: disabledInput.jumpRelease = value; break;

            case InputType.prototypeActionA: disabledInput.prototypeActionA = value; break;
            case InputType.prototypeActionAHold: disabledInput.prototypeActionAHold = value; break;
            case InputType.prototypeActionB: disabledInput.prototypeActionB = value; break;
            case InputType.prototypeActionBHold: disabledInput.prototypeActionBHold = value; break;
        }
    }

    /// <summary>
    /// Axis values come only from the record, never from Rewired here, so they are as fresh as the
    /// last UpdateInputs pass or SetInputValue call. Example: horizontal stored as 0.8 but disabled
    /// above the passed level returns 0, as does any call while noInput is set or any call with a
    /// button type.
    /// </summary>
    public float GetAxisInputValue(InputType inputData, DisabledType disabledType = DisabledType.none)
    {
        if (GetDisabledInputValue(inputData, disabledType))
        {
            return 0f;
        }

        if (noInput)
            return 0f;

        switch (inputData)
        {
            case InputType.horizontal: return data.horizontal;
            case InputType.vertical: return data.vertical;
            case InputType.dash: return data.dash;
            case InputType.verticalDash: return data.verticalDash;
            default: return 0f;
        }
    }

    /// <summary>
    /// True when the stored level for this input is strictly above the given level, comparing enum
    /// values. A caller passing a higher level ignores lighter disables: an input whose stored
    /// level equals the passed level still counts as enabled. Types with no case return false, so
    /// they are never reported disabled.
    /// </summary>
    public bool GetDisabledInputValue(InputType inputData, DisabledType type)
    {
        switch (inputData)
        {
            case InputType.horizontal: return disabledInput.horizontal > type;
            case InputType.vertical: return disabledInput.vertical > type;
            case InputType.dash: return disabledInput.dash > type;
            case InputType.verticalDash: return disabledInput.verticalDash > type;
            case InputType.dashButton: return disabledInput.dashButton > type;

            case InputType.attack: return disabledInput.attack > type;
            case InputType.heavyAttack: return disabledInput.heavyAttack > type;
            case InputType.heavyAttackHold: return disabledInput.heavyAttackHold > type;
            case InputType.grab: return disabledInput.grab > type;
            case InputType.grabHold: return disabledInput.grabHold > type;
            case InputType.jump: return disabledInput.jump > type;
            case InputType.jumpHold: return disabledInput.jumpHold > type;
            case InputType.powerUp: return disabledInput.powerUp > type;
            case InputType.powerUpHold: return disabledInput.powerUpHold > type;
            case InputType.powerUpDoubleInput1: return disabledInput.powerUpDoubleInput1 > type;
            case InputType.powerUpDoubleInput1Hold: return disabledInput.powerUpDoubleInput1Hold > type;
            case InputType.powerUpDoubleInput2: return disabledInput.powerUpDoubleInput2 > type;
            case InputType.powerUpDoubleInput2Hold: return disabledInput.powerUpDoubleInput2Hold > type;
            case InputType.select: return disabledInput.select > type;
            case InputType.start: return disabledInput.start > type;
            case InputType.specialAttack: return disabledInput.specialAttack > type;
            case InputType.specialAttackHold: return disabledInput.specialAttackHold > type;
            case InputType.controlledAction: return disabledInput.controlledAction > type;
            case InputType.controlledActionHold: return disabledInput.controlledActionHold > type;
            case InputType.changePlayer: return disabledInput.changePlayer > type;
            case InputType.changePlayerShortPress: return disabledInput.changePlayerShortPress > type;
            case InputType.changePlayerLongPress: return disabledInput.changePlayerLongPress > type;
            case InputType.changePlayerLeft: return disabledInput.changePlayerLeft > type;
            case InputType.changePlayerLeftShortPress: return disabledInput.changePlayerLeftShortPress > type;
            case InputType.changePlayerLeftLongPress: return disabledInput.changePlayerLeftLongPress > type;
            case InputType.jumpRelease: return disabledInput.jumpRelease > type;

            case InputType.prototypeActionA: return disabledInput.prototypeActionA > type;
            case InputType.prototypeActionAHold: return disabledInput.prototypeActionAHold > type;
            case InputType.prototypeActionB: return disabledInput.prototypeActionB > type;
            case InputType.prototypeActionBHold: return disabledInput.prototypeActionBHold > type;
            default: return false;
        }
    }

    /// <summary>
    /// True when the special attack is held, or the heavy attack is pressed or held; each part goes
    /// through GetInputValue with the default level, so disabling one part leaves the others
    /// working.
    /// </summary>
    public bool GetInputChargedAttackHold()
    {
        if (GetInputValue(InputType.specialAttackHold))
        {
            return true;
        }

        if (GetInputValue(InputType.heavyAttack) ||
            GetInputValue(InputType.heavyAttackHold))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Accepts the dedicated power-up press, or the two-button combination where one button goes
    /// down while the other is held. Example: holding button 2 and then pressing button 1 gives
    /// powerUpDoubleInput1 and powerUpDoubleInput2Hold both true, so this returns true.
    /// </summary>
    public bool GetInputPowerUp()
    {
        if (GetInputValue(InputType.powerUp))
        {
            return true;
        }

        if ((GetInputValue(InputType.powerUpDoubleInput1) && GetInputValue(InputType.powerUpDoubleInput2Hold)) ||
            (GetInputValue(InputType.powerUpDoubleInput1Hold) && GetInputValue(InputType.powerUpDoubleInput2)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looser than GetInputPowerUp: the dedicated press, or either half of the combination merely
    /// held, is enough.
    /// </summary>
    public bool GetAtLeastOneInputPowerUp()
    {
        if (GetInputValue(InputType.powerUp))
        {
            return true;
        }

        if (GetInputValue(InputType.powerUpDoubleInput1Hold) ||
            GetInputValue(InputType.powerUpDoubleInput2Hold))
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Held form of the power-up: the dedicated button held, or both halves of the combination held
    /// at the same time.
    /// </summary>
    public bool GetInputPowerUpHold()
    {
        if (GetInputValue(InputType.powerUpHold))
        {
            return true;
        }

        if (GetInputValue(InputType.powerUpDoubleInput1Hold) &&
            GetInputValue(InputType.powerUpDoubleInput2Hold))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A remote online view in PvP reads synced data, an AI player reads data its AI wrote (its
    /// Rewired player is cleared by InitAI, in every mode), and everyone else polls devices.
    /// </summary>
    public bool GetInputValue(InputType inputData, DisabledType disabledType = DisabledType.none)
    {
        // The disable check runs before a source is picked, so a disable mutes remote and AI
        // inputs as well as local polling.
        if (GetDisabledInputValue(inputData, disabledType))
        {
            return false;
        }

        // Outside PvP modes ownership is not checked, so an online view that is not ours still
        // goes to the AI or local branch.
        if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp())
        {
            // The remote check comes before the AI check, so in online PvP a remote AI character
            // is read from the record through the network reader.
            if (PlayerNetSpawner.isOnline && !(controller.MyPhotonView.isMine))
                return GetInputValueFromNetwork(inputData);
            else if (controller && controller.GetIsPlayerIA())
                return GetInputValueAI(inputData);
            else
                return GetInputValueLocal(inputData);
        }
        else if (controller && controller.GetIsPlayerIA())
            return GetInputValueAI(inputData);
        else
            return GetInputValueLocal(inputData);
    }

    /// <summary>
    /// Returns the stored button value from the record; axis types return false because they are
    /// read through GetAxisInputValue.
    /// </summary>
    bool GetInputValueFromNetwork(InputType inputData)
    {
        switch (inputData)
        {
            case InputType.attack: return data.attack;
            case InputType.heavyAttack: return data.heavyAttack;
            case InputType.heavyAttackHold: return data.heavyAttackHold;
            case InputType.grab: return data.grab;
            case InputType.grabHold: return data.grabHold;
            case InputType.jump: return data.jump;
            case InputType.jumpHold: return data.jumpHold;

            case InputType.powerUp: return data.powerUp;
            case InputType.powerUpHold: return data.powerUpHold;
            case InputType.powerUpDoubleInput1: return data.powerUpDoubleInput1;
            case InputType.powerUpDoubleInput1Hold: return data.powerUpDoubleInput1Hold;
            case InputType.powerUpDoubleInput2: return data.powerUpDoubleInput2;
            case InputType.powerUpDoubleInput2Hold: return data.powerUpDoubleInput2Hold;

            case InputType.dashButton: return data.dashButton;
            case InputType.select: return data.select;
            case InputType.start: return data.start;

            case InputType.specialAttack: return data.specialAttack;
            case InputType.specialAttackHold: return data.specialAttackHold;
            case InputType.controlledAction: return data.controlledAction;
            case InputType.controlledActionHold: return data.controlledActionHold;
            case InputType.changePlayer: return data.changePlayer;
            case InputType.changePlayerShortPress: return data.changePlayerShortPress;
            case InputType.changePlayerLongPress: return data.changePlayerLongPress;
            case InputType.changePlayerLeft: return data.changePlayerLeft;
            case InputType.changePlayerLeftShortPress: return data.changePlayerLeftShortPress;
            case InputType.changePlayerLeftLongPress: return data.changePlayerLeftLongPress;

            case InputType.jumpRelease: return data.jumpRelease;

            case InputType.prototypeActionA: return data.prototypeActionA;
            case InputType.prototypeActionAHold: return data.prototypeActionAHold;
            case InputType.prototypeActionB: return data.prototypeActionB;
            case InputType.prototypeActionBHold: return data.prototypeActionBHold;
            default: return false;
        }
    }

    /// <summary>
    /// Polls the controller's Rewired player, storing most results into the record so it mirrors
    /// the last local read; select, start and the prototype actions are returned without being
    /// stored.
    /// </summary>
    bool GetInputValueLocal(InputType inputData)
    {
        if (noInput)
            return false;

        switch (inputData)
        {
            // Plain types use GetButtonDown, true only on the step the button goes down, while
            // Hold types use GetButton, true for as long as it is held.
            case InputType.attack: return data.attack = controller.PlayerInput.GetButtonDown(RewiredActionMaps.attack);
            case InputType.heavyAttack: return data.heavyAttack = controller.PlayerInput.GetButtonDown(RewiredActionMaps.heavyAttack);
            case InputType.heavyAttackHold: return data.heavyAttackHold = controller.PlayerInput.GetButton(RewiredActionMaps.heavyAttack);
            case InputType.grab: return data.grab = controller.PlayerInput.GetButtonDown(RewiredActionMaps.grab);
            case InputType.grabHold: return data.grabHold = controller.PlayerInput.GetButton(RewiredActionMaps.grab);
            case InputType.jump: return data.jump = controller.PlayerInput.GetButtonDown(RewiredActionMaps.jump);
            case InputType.jumpHold: return data.jumpHold = controller.PlayerInput.GetButton(RewiredActionMaps.jump);

            case InputType.powerUp: return data.powerUp = controller.PlayerInput.GetButtonDown(RewiredActionMaps.PowerUp);
            case InputType.powerUpHold: return data.powerUpHold = controller.PlayerInput.GetButton(RewiredActionMaps.PowerUp);
            case InputType.powerUpDoubleInput1: return data.powerUpDoubleInput1 = controller.PlayerInput.GetButtonDown(RewiredActionMaps.PowerUp_Double_1);
            case InputType.powerUpDoubleInput1Hold: return data.powerUpDoubleInput1Hold = controller.PlayerInput.GetButton(RewiredActionMaps.PowerUp_Double_1);
            case InputType.powerUpDoubleInput2: return data.powerUpDoubleInput2 = controller.PlayerInput.GetButtonDown(RewiredActionMaps.PowerUp_Double_2);
            case InputType.powerUpDoubleInput2Hold: return data.powerUpDoubleInput2Hold = controller.PlayerInput.GetButton(RewiredActionMaps.PowerUp_Double_2);

            // Unlike the other plain types, dashButton reports whether the button is held, not
            // whether it was just pressed.
            case InputType.dashButton: return data.dashButton = controller.PlayerInput.GetButton(RewiredActionMaps.dashButton);
            // Menu select and back are not written to the record, so readers of the record never
            // get them from this path.
            case InputType.select: return controller.PlayerInput.GetButtonDown(RewiredActionMaps.menuSelect);
            case InputType.start: return controller.PlayerInput.GetButtonDown(RewiredActionMaps.menuBack);

            case InputType.specialAttack: return data.specialAttack = controller.PlayerInput.GetButtonDown(RewiredActionMaps.specialAttack);
            case InputType.specialAttackHold: return data.specialAttackHold = controller.PlayerInput.GetButton(RewiredActionMaps.specialAttack);
            case InputType.controlledAction: return data.controlledAction = controller.PlayerInput.GetButtonDown(RewiredActionMaps.controlledAction);
            case InputType.controlledActionHold: return data.controlledActionHold = controller.PlayerInput.GetButton(RewiredActionMaps.controlledAction);
            // Short-press variants turn true when the button is released after a short press and
            // long-press variants once it has been held long enough, by Rewired's press timing;
            // switchShake forces all six change-player variants true.
            case InputType.changePlayer: return data.changePlayer = controller.PlayerInput.GetButtonDown(RewiredActionMaps.changePlayer) || switchShake;
            case InputType.changePlayerShortPress: return data.changePlayerShortPress = controller.PlayerInput.GetButtonShortPressUp(RewiredActionMaps.changePlayer) || switchShake;
            case InputType.changePlayerLongPress: return data.changePlayerLongPress = controller.PlayerInput.GetButtonLongPress(RewiredActionMaps.changePlayer) || switchShake;
            case InputType.changePlayerLeft: return data.changePlayerLeft = controller.PlayerInput.GetButtonDown(RewiredActionMaps.changePlayerLeft) || switchShake;
            case InputType.changePlayerLeftShortPress: return data.changePlayerLeftShortPress = controller.PlayerInput.GetButtonShortPressUp(RewiredActionMaps.changePlayerLeft) || switchShake; ;
            case InputType.changePlayerLeftLongPress: return data.changePlayerLeftLongPress = controller.PlayerInput.GetButtonLongPress(RewiredActionMaps.changePlayerLeft) || switchShake;

            // jumpRelease is true on the step the jump button comes up.
            case InputType.jumpRelease: return data.jumpRelease = controller.PlayerInput.GetButtonUp(RewiredActionMaps.jump);

            case InputType.prototypeActionA: return controller.PlayerInput.GetButtonDown(RewiredActionMaps.prototypeActionA);
            case InputType.prototypeActionAHold: return controller.PlayerInput.GetButton(RewiredActionMaps.prototypeActionA);
            case InputType.prototypeActionB: return controller.PlayerInput.GetButtonDown(RewiredActionMaps.prototypeActionB);
            case InputType.prototypeActionBHold: return controller.PlayerInput.GetButton(RewiredActionMaps.prototypeActionB);
            default: return false;
        }
    }

    /// <summary>
    /// Same lookup as GetInputValueFromNetwork; an AI gets button values only from what was written
    /// into the record, such as through SetInputValue.
    /// </summary>
    bool GetInputValueAI(InputType inputData)
    {
        switch (inputData)
        {
            case InputType.attack: return data.attack;
            case InputType.heavyAttack: return data.heavyAttack;
            case InputType.heavyAttackHold: return data.heavyAttackHold;
            case InputType.grab: return data.grab;
            case InputType.grabHold: return data.grabHold;
            case InputType.jump: return data.jump;
            case InputType.jumpHold: return data.jumpHold;

            case InputType.powerUp: return data.powerUp;
            case InputType.powerUpHold: return data.powerUpHold;
            case InputType.powerUpDoubleInput1: return data.powerUpDoubleInput1;
            case InputType.powerUpDoubleInput1Hold: return data.powerUpDoubleInput1Hold;
            case InputType.powerUpDoubleInput2: return data.powerUpDoubleInput2;
            case InputType.powerUpDoubleInput2Hold: return data.powerUpDoubleInput2Hold;

            case InputType.dashButton: return data.dashButton;
            case InputType.select: return data.select;
            case InputType.start: return data.start;

            case InputType.specialAttack: return data.specialAttack;
            case InputType.specialAttackHold: return data.specialAttackHold;
            case InputType.controlledAction: return data.controlledAction;
            case InputType.controlledActionHold: return data.controlledActionHold;
            case InputType.changePlayer: return data.changePlayer;
            case InputType.changePlayerShortPress: return data.changePlayerShortPress;
            case InputType.changePlayerLongPress: return data.changePlayerLongPress;
            case InputType.changePlayerLeft: return data.changePlayerLeft;
            case InputType.changePlayerLeftShortPress: return data.changePlayerLeftShortPress;
            case InputType.changePlayerLeftLongPress: return data.changePlayerLeftLongPress;

            case InputType.jumpRelease: return data.jumpRelease;

            case InputType.prototypeActionA: return data.prototypeActionA;
            case InputType.prototypeActionAHold: return data.prototypeActionAHold;
            case InputType.prototypeActionB: return data.prototypeActionB;
            case InputType.prototypeActionBHold: return data.prototypeActionBHold;
            default: return false;
        }
    }

    /// <summary>
    /// Resolves a Rewired action id to an InputType and queries it; hold picks the Hold variant
    /// where one exists. An id with no action, or an action with no case in
    /// RewiredActionToInputType, resolves to select, so the call becomes a select query.
    /// </summary>
    public bool GetInputValue(int inputRewiredID, DisabledType disabledType = DisabledType.none, bool hold = false)
    {
        var rew = ReInput.mapping.GetAction(inputRewiredID);
        var type = RewiredActionToInputType(rew, hold);
        return GetInputValue(type, disabledType);
    }

    /// <summary>
    /// Same as the id overload but starting from the action object; a null action also resolves to
    /// select.
    /// </summary>
    public bool GetInputValue(InputAction rewiredInputAction, DisabledType disabledType = DisabledType.none, bool hold = false)
    {
        var type = RewiredActionToInputType(rewiredInputAction, hold);
        return GetInputValue(type, disabledType);
    }

    /// <summary>
    /// Online, only the owner's handler polls axes, and a remote view keeps whatever axis values
    /// other code put in the record; offline every handler polls.
    /// </summary>
    private void FixedUpdate()
    {
        if (PlayerNetSpawner.isOnline)
        {
            if (controller && controller.MyPhotonView.isMine)
            {
                UpdateInputs();
            }
        }
        else
        {
            UpdateInputs();
        }
    }

    public void UpdateInputs()
    {
        // With no Rewired player the axes in the record are left as they are.
        if (controller.PlayerInput == null)
            return;

        // Action ids 0 and 1 are passed straight to Rewired for the two movement axes. An axis
        // disabled at any level above zero is written as 0 rather than keeping its last reading.
        data.horizontal = (int)disabledInput.horizontal > 0 ? 0 : controller.PlayerInput.GetAxis(0);
        data.vertical = (int)disabledInput.vertical > 0 ? 0 : controller.PlayerInput.GetAxis(1);
        data.dash = (int)disabledInput.dash > 0 ? 0 : controller.PlayerInput.GetAxis(RewiredActionMaps.dash);
        data.verticalDash = (int)disabledInput.verticalDash > 0 ? 0 : controller.PlayerInput.GetAxis(RewiredActionMaps.verticalDash);
    }

    /// <summary>
    /// Maps a Rewired action to its InputType; hold picks the Hold variant for actions that have
    /// one and is ignored for the rest. A null action, or an action id with no case, returns
    /// select.
    /// </summary>
    public static InputType RewiredActionToInputType(InputAction action, bool hold = false)
    {
        InputType ret = InputType.select;

        if (action == null)
            return ret;

        switch (action.id)
        {
            case RewiredActionMaps.horizontal:
                ret = InputType.horizontal;
                break;
            // The gameplay and menu vertical actions both map to the same vertical input.
            case RewiredActionMaps.vertical:
            case RewiredActionMaps.menuVertical:
                ret = InputType.vertical;
                break;
            case RewiredActionMaps.dash:
                ret = InputType.dash;
                break;
            case RewiredActionMaps.verticalDash:
                ret = InputType.verticalDash;
                break;
            case RewiredActionMaps.dashButton:
                ret = InputType.dashButton;
                break;
            case RewiredActionMaps.jump:
                ret = hold ? InputType.jumpHold : InputType.jump;
                break;
            case RewiredActionMaps.attack:
                ret = InputType.attack;
                break;
            case RewiredActionMaps.heavyAttack:
                ret = hold ? InputType.heavyAttackHold : InputType.heavyAttack;
                break;
            case RewiredActionMaps.PowerUp:
                ret = hold ? InputType.powerUpHold : InputType.powerUp;
                break;
            case RewiredActionMaps.grab:
                ret = hold ? InputType.grabHold : InputType.grab;
                break;
            case RewiredActionMaps.menuBack:
                ret = InputType.start;
                break;
            case RewiredActionMaps.menuSelect:
                ret = InputType.select;
                break;
            case RewiredActionMaps.specialAttack:
                ret = hold ? InputType.specialAttackHold : InputType.specialAttack;
                break;
            case RewiredActionMaps.controlledAction:
                ret = hold ? InputType.controlledActionHold : InputType.controlledAction;
                break;
            // The change-player actions map only to their plain press, never to the short- or
            // long-press variants.
            case RewiredActionMaps.changePlayer:
                ret = InputType.changePlayer;
                break;
            case RewiredActionMaps.changePlayerLeft:
                ret = InputType.changePlayerLeft;
                break;

            case RewiredActionMaps.PowerUp_Double_1:
                ret = hold ? InputType.powerUpDoubleInput1Hold : InputType.powerUpDoubleInput1;
                break;
            case RewiredActionMaps.PowerUp_Double_2:
                ret = hold ? InputType.powerUpDoubleInput2Hold : InputType.powerUpDoubleInput2;
                break;

            case RewiredActionMaps.prototypeActionA:
                ret = hold ? InputType.prototypeActionAHold : InputType.prototypeActionA;
                break;
            case RewiredActionMaps.prototypeActionB:
                ret = hold ? InputType.prototypeActionBHold : InputType.prototypeActionB;
                break;
        }

        return ret;
    }

    /// <summary>
    /// Linear search over every Rewired action, each mapped with hold false; the first whose
    /// mapping equals type is returned. So Hold variants, jumpRelease and the short- and long-press
    /// types give null, a select lookup returns the first action that is menuSelect or has no case,
    /// and a vertical lookup the first of vertical or menuVertical in list order.
    /// </summary>
    public static InputAction InputTypeToRewiredAction(InputType type)
    {
        for (int i = 0; i < ReInput.mapping.Actions.Count; i++)
        {
            if (RewiredActionToInputType(ReInput.mapping.Actions[i]) == type)
            {
                return ReInput.mapping.Actions[i];
            }
        }

        return null;
    }

    public float DirectionSign()
    {
        // Mathf.Sign returns 1 for zero: horizontal -0.3 gives -1, while 0 or 0.4 gives 1, so a
        // neutral axis reads as positive.
        return Mathf.Sign(data.horizontal);
    }

    public bool IsInputConditionRespected(InputAction action, AxisInputParameters axisParam = null, InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
    {
        // A null action is never counted as respected.
        if (action != null)
        {
            return IsInputConditionRespected(action.id, axisParam, inputBehaviorType);
        }
        return false;
    }

    public bool IsInputConditionRespected(InputType action, AxisInputParameters axisParam = null, InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
    {
        // The InputType is turned back into a Rewired action, so types with no matching action,
        // such as Hold variants, always give false here.
        InputAction foundInput = InputTypeToRewiredAction(action);

        if (foundInput != null)
        {
            return IsInputConditionRespected(foundInput.id, axisParam, inputBehaviorType);
        }
        return false;
    }

    /// <summary>
    /// Polls Rewired directly, bypassing the record, disable levels and noInput. It checks only
    /// when Photon is not connected or the view is ours; a remote view always gets false.
    /// </summary>
    public bool IsInputConditionRespected(int action, AxisInputParameters axisParam = null, InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
    {
        if (!controller || controller.PlayerInput == null)
            return false;

        bool inputRespected = false;

        if (!PhotonNetwork.connected || controller.MyPhotonView.isMine)
        {
            if (axisParam != null)
            {
                float value = controller.PlayerInput.GetAxisRaw(action);

                // The axis must reach the needed magnitude on the same side. Example: neededValue
                // -0.5 accepts -0.7 but not -0.3 or 0.7. Since Mathf.Sign(0) is 1, a neededValue
                // of 0 accepts 0 or any positive value and rejects negatives.
                inputRespected = Mathf.Abs(value) >= Mathf.Abs(axisParam.neededValue) && Mathf.Sign(value) == Mathf.Sign(axisParam.neededValue);
            }
            else
            {
                // Without axis parameters the behavior type picks the Rewired button query; any
                // unlisted value falls back to the press query.
                switch (inputBehaviorType)
                {
                    case InputBehaviorType.Down:
                        inputRespected = controller.PlayerInput.GetButtonDown(action);
                        break;

                    case InputBehaviorType.Hold:
                        inputRespected = controller.PlayerInput.GetButton(action);
                        break;

                    case InputBehaviorType.Release:
                        inputRespected = controller.PlayerInput.GetButtonUp(action);
                        break;

                    case InputBehaviorType.LongPress:
                        inputRespected = controller.PlayerInput.GetButtonLongPress(action);
                        break;

                    case InputBehaviorType.ShortPress:
                        inputRespected = controller.PlayerInput.GetButtonShortPressUp(action);
                        break;

                    default:
                        inputRespected = controller.PlayerInput.GetButtonDown(action);
                        break;
                }
            }
        }

        return inputRespected;
    }

    /// <summary>
    /// Calls both overloads for every InputType, and each ignores the types it does not handle, so
    /// together they set every button in the record to false and every axis to 0. Disable levels
    /// are left as they are.
    /// </summary>
    public void ResetAllInput()
    {
        for (int i = 0; i < AllInputTypes.Length; i++)
        {
            SetInputValue(AllInputTypes[i], false);
            SetInputValue(AllInputTypes[i], 0f);
        }
    }

    /// <summary>
    /// The four inputs that carry float values; every other InputType is treated as a button.
    /// </summary>
    private static readonly HashSet<InputType> axisInputs = new HashSet<InputType>() { InputType.horizontal, InputType.vertical, InputType.dash, InputType.verticalDash };

    public static bool IsAxisInput(InputType action)
    {
        return axisInputs.Contains(action);
    }

    public static bool IsAxisInput(int action)
    {
        // An unknown id resolves through RewiredActionToInputType to select, so it is never
        // reported as an axis.
        return axisInputs.Contains(RewiredActionToInputType(ReInput.mapping.GetAction(action)));
    }

    public static void CallControllerApplet()
    {
	}
}
