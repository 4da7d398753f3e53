/*
 * Rebinding button for one action. ChangeInput collects the player's current binding for the
 * action configured on changeImgCmp, plus the first joystick, keyboard and mouse controller maps,
 * and hands them all to OptionPCControlsMenu.ChangeInput. If no menu has been assigned, the press
 * is ignored.
 */
using Rewired;
using UnityEngine;

public class KeyBindingElement : MonoBehaviour
{
	public ChangeImgDependingOnAction changeImgCmp;

	/// <summary>
	/// Assigned by other code; while null, ChangeInput returns at once.
	/// </summary>
	public OptionPCControlsMenu pcControlsMenu { get; set; }

	public void ChangeInput()
	{
		if (pcControlsMenu == null)
		{
			return;
		}
		pcControlsMenu.ChangeInput(changeImgCmp, GetActionElement(), GetJoystickControllerMap(), GetKeyboardControllerMap(), GetMouseControllerMap());
	}

	/// <summary>
	/// For axis actions, the binding whose axisContribution matches the wanted direction is chosen,
	/// since each direction can have its own element map. Controller types other than keyboard and
	/// joystick give null.
	/// </summary>
	private ActionElementMap GetActionElement()
	{
		ActionElementMap actionElementMap = null;
		if (changeImgCmp.controllerType == ControllerType.Keyboard)
		{
			if (!changeImgCmp.isAxis)
			{
				actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, changeImgCmp.actionNeeded, false);
			}
			else
			{
				// Takes the first keyboard binding whose direction matches; if none matches, the
				// result stays null.
				ActionElementMap[] keyboardMaps = changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, changeImgCmp.actionNeeded, false);
				foreach (ActionElementMap axisMap in keyboardMaps)
				{
					if (axisMap.axisContribution == changeImgCmp.axisContribution)
					{
						actionElementMap = axisMap;
						break;
					}
				}
			}
			if (actionElementMap == null)
			{
				// With no keyboard binding, a mouse binding for the same action is used instead.
				actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, changeImgCmp.actionNeeded, false);
			}
		}
		else if (changeImgCmp.controllerType == ControllerType.Joystick)
		{
			if (!changeImgCmp.isAxis)
			{
				actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, changeImgCmp.actionNeeded, false);
			}
			else
			{
				ActionElementMap[] joystickMaps = changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(ControllerType.Joystick, changeImgCmp.actionNeeded, false);
				foreach (ActionElementMap axisMap in joystickMaps)
				{
					if (axisMap.axisContribution == changeImgCmp.axisContribution)
					{
						actionElementMap = axisMap;
						break;
					}
				}
			}
		}
		return actionElementMap;
	}

	/// <summary>
	/// Returns the first joystick map in GetAllMaps order, or null when the player has none; the
	/// keyboard and mouse versions below follow the same pattern.
	/// </summary>
	private ControllerMap GetJoystickControllerMap()
	{
		ControllerMap[] allMaps = changeImgCmp.InputPlayer.controllers.maps.GetAllMaps();
		foreach (ControllerMap controllerMap in allMaps)
		{
			if (controllerMap.controllerType == ControllerType.Joystick)
			{
				return controllerMap;
			}
		}
		return null;
	}

	private ControllerMap GetKeyboardControllerMap()
	{
		ControllerMap[] allMaps = changeImgCmp.InputPlayer.controllers.maps.GetAllMaps();
		foreach (ControllerMap controllerMap in allMaps)
		{
			if (controllerMap.controllerType == ControllerType.Keyboard)
			{
				return controllerMap;
			}
		}
		return null;
	}

	private ControllerMap GetMouseControllerMap()
	{
		ControllerMap[] allMaps = changeImgCmp.InputPlayer.controllers.maps.GetAllMaps();
		foreach (ControllerMap controllerMap in allMaps)
		{
			if (controllerMap.controllerType == ControllerType.Mouse)
			{
				return controllerMap;
			}
		}
		return null;
	}
}
