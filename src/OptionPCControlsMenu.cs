/*
 * Options page that chooses, per Rewired player, between keyboard and mouse, a joystick or no
 * controller, and rebinds that player's actions. Start collects the KeyBindingElement children,
 * links them back to this menu, builds two InputMappers and selects player 0. ChangeCurrentPlayer
 * picks a control type from the hardware the player holds, and ChangeControlType moves keyboard,
 * mouse and joysticks between players and refreshes the binding images. ChangeInput starts
 * listening for a new binding and shows a modal dialog, which the mapper events close.
 * ApplyModification deactivates extra players left with no controller and saves the mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
public class OptionPCControlsMenu : OptionGlobalSubMenu
{
	/// <summary>
	/// Filled once in Start; each element's changeImgCmp is retargeted to the current player and
	/// controller type before it is redrawn.
	/// </summary>
	private List<KeyBindingElement> keyBindingList = new List<KeyBindingElement>();

	[Header("Reference")]
	public Button[] playersButton;
	/// <summary>
	/// Indexed in parallel with playersButton, as is playersButtonOrnement2, so all three arrays
	/// need the same length.
	/// </summary>
	public Image[] playersButtonOrnement1;
	public Image[] playersButtonOrnement2;
	public Button joystickButton;
	public Button keyboardButton;
	public Button noControllerButton;
	/// <summary>
	/// ChangeControlType uses index 0 to mark no controller, 1 to mark joystick and 2 to mark
	/// keyboard.
	/// </summary>
	public GameObject[] controlTypeOrnement;
	public GameObject keyBindingHolder;
	public GameObject joypadNameGameObject;
	public GameObject noControllerAssignedPanel;
	public Text joypadNameText;
	/// <summary>
	/// Kept in the same order as the joypadCombo options, so a dropdown index maps straight to a
	/// joystick.
	/// </summary>
	private List<Joystick> avalaibleJoysticks = new List<Joystick>();
	public Dropdown joypadCombo;
	/// <summary>
	/// While true, ChangeControlType accepts any type, even one equal to controllerType.
	/// </summary>
	private bool noControllerAssignement;
	/// <summary>
	/// Custom is used as the marker for the no-controller state.
	/// </summary>
	private ControllerType controllerType;
	public GameObject chooseKeyDialog;
	public Localize chooseKeyDialogText;
	private InputMapper inputMapper;
	/// <summary>
	/// The contexts of the last ChangeInput call; the mapped events read them to delete a binding
	/// left in the other map.
	/// </summary>
	private InputMapper.Context lastContext;
	private InputMapper mouseInputMapper;
	private InputMapper.Context mouseLastContext;
	private CanvasGroup canvasGroup;
	/// <summary>
	/// Pending hide coroutine; when it is non-null, a second hide is not started, and
	/// DisplayChooseKeyDialog cancels it.
	/// </summary>
	private Coroutine hideDialog;
	private Joystick currentJoystick;

	[Header("Text")]
	[I2Term]
	public string chooseKeyTerm;

	[I2Term]
	public string chooseKeyRetryTerm;

	[I2Term]
	public string noControllerAssignTerm;

	[Header("Color")]
	public Color selectColor;

	public Color unselectColor;

	/// <summary>
	/// Rewired player id; it is also the index into playersButton.
	/// </summary>
	public int currentPlayer { get; set; }

	private void Awake()
	{
	}

	/// <summary>
	/// keyBindingList must be filled before ChangeCurrentPlayer, because ReinitKeyBindingImage
	/// walks it.
	/// </summary>
	public void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		currentPlayer = 0;
		controllerType = ControllerType.Keyboard;
		joypadNameGameObject.SetActive(false);
		InitInputMapper();
		keyBindingList.AddRange(keyBindingHolder.GetComponentsInChildren<KeyBindingElement>());
		foreach (KeyBindingElement keyBinding in keyBindingList)
		{
			keyBinding.pcControlsMenu = this;
		}
		// On first activation OnEnable runs before Start, with an empty keyBindingList; this call
		// repeats the selection now that the bindings are linked.
		ChangeCurrentPlayer(0, true);
	}

	public void OnEnable()
	{
		ChangeCurrentPlayer(0, true);
	}

	/// <summary>
	/// Retargets every binding image to the current player and type, then redraws them.
	/// </summary>
	private void ReinitKeyBindingImage()
	{
		foreach (KeyBindingElement item in keyBindingList)
		{
			item.changeImgCmp.playerId = currentPlayer;
			item.changeImgCmp.controllerType = controllerType;
		}
		RefreshKeyBindingImage();
	}

	private void RefreshKeyBindingImage()
	{
		foreach (KeyBindingElement item in keyBindingList)
		{
			item.changeImgCmp.Refresh();
		}
	}

	/// <summary>
	/// Points the Down navigation of every player tab at the given selectable.
	/// </summary>
	private void ChangePlayerChooseNavigation(Selectable newSelectOnDown)
	{
		for (int i = 0; i < playersButton.Length; i++)
		{
			Navigation navigation = playersButton[i].navigation;
			navigation.selectOnDown = newSelectOnDown;
			playersButton[i].navigation = navigation;
		}
	}

	/// <summary>
	/// Single-argument overload for UI events: it changes player without forcing and plays the
	/// validate sound. The two-argument call resolves to the other overload.
	/// </summary>
	public void ChangeCurrentPlayer(int newPlayer)
	{
		ChangeCurrentPlayer(newPlayer, false);
		OnValidate();
	}

	public void ChangeCurrentPlayer(int newPlayer, bool force = false)
	{
		if (force || currentPlayer != newPlayer)
		{
			currentPlayer = newPlayer;
			// Player 0 hides the no-controller option, so the joystick button takes over that
			// button's Up target and navigation skips it.
			if (currentPlayer == 0)
			{
				noControllerButton.gameObject.SetActive(false);
				Navigation navigation = joystickButton.navigation;
				navigation.selectOnUp = noControllerButton.navigation.selectOnUp;
				joystickButton.navigation = navigation;
				ChangePlayerChooseNavigation(joystickButton);
			}
			else
			{
				noControllerButton.gameObject.SetActive(true);
				Navigation navigation = joystickButton.navigation;
				navigation.selectOnUp = noControllerButton;
				joystickButton.navigation = navigation;
				ChangePlayerChooseNavigation(noControllerButton);
			}
			// Highlights the chosen tab and its ornaments, and dims the rest.
			for (int i = 0; i < playersButton.Length; i++)
			{
				if (i == newPlayer)
				{
					playersButton[i].GetComponent<Text>().color = selectColor;
					playersButtonOrnement1[i].gameObject.SetActive(true);
					playersButtonOrnement2[i].gameObject.SetActive(true);
					playersButtonOrnement1[i].color = selectColor;
					playersButtonOrnement2[i].color = selectColor;
				}
				else
				{
					playersButtonOrnement1[i].gameObject.SetActive(false);
					playersButtonOrnement2[i].gameObject.SetActive(false);
					playersButton[i].GetComponent<Text>().color = unselectColor;
				}
			}
			Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
			// Order of choice: a joystick the player already holds, then the keyboard, then a free
			// joystick, else no controller.
			if (player.controllers.joystickCount > 0)
			{
				ChangeControlType(1, true);
			}
			else if (player.controllers.hasKeyboard)
			{
				ChangeControlType(0, true);
			}
			else
			{
				Controller controller = null;
				for (int j = 0; j < ReInput.controllers.joystickCount; j++)
				{
					// A joystick qualifies if this player already owns it or no player has it
					// assigned.
					if (player.controllers.ContainsController(ReInput.controllers.Joysticks[j]) || !ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[j]))
					{
						controller = ReInput.controllers.Joysticks[j];
						break;
					}
				}
				if ((object)controller != null)
				{
					// In Rewired the true flag removes the joystick from any other player.
					player.controllers.AddController(controller, true);
					ChangeControlType(1, true);
				}
				else
				{
					ChangeControlType(-1, true);
				}
			}
			ReinitKeyBindingImage();
		}
	}

	public void ChangeControlType(int type)
	{
		ChangeControlType(type, false);
		OnValidate();
	}

	public void ChangeControlType(int type, bool force = false)
	{
		// Continues only when forced, when leaving the no-controller state, or when the requested
		// type differs from the current one.
		if (!(force || noControllerAssignement || type != (int)controllerType))
		{
			return;
		}
		switch (type)
		{
		// No controller: the player loses keyboard, mouse and all joysticks, and the bindings give
		// way to the no-controller panel.
		case -1:
		{
			noControllerAssignement = true;
			controllerType = ControllerType.Custom;
			noControllerButton.GetComponent<Text>().color = selectColor;
			keyboardButton.GetComponent<Text>().color = unselectColor;
			joystickButton.GetComponent<Text>().color = unselectColor;
			Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
			player.controllers.hasKeyboard = false;
			player.controllers.hasMouse = false;
			player.controllers.ClearAllControllers();
			joypadNameGameObject.SetActive(false);
			keyBindingHolder.SetActive(false);
			noControllerAssignedPanel.SetActive(true);
			controlTypeOrnement[0].SetActive(true);
			controlTypeOrnement[1].SetActive(false);
			controlTypeOrnement[2].SetActive(false);
			break;
		}
		// Joystick: nothing changes unless GetAssignableJoystick finds one, which may be taken
		// from another player.
		case 1:
		{
			Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
			Controller assignableJoystick = GetAssignableJoystick(player);
			if ((object)assignableJoystick != null)
			{
				player.controllers.AddController(assignableJoystick, true);
				controllerType = ControllerType.Joystick;
				noControllerAssignement = false;
				noControllerButton.GetComponent<Text>().color = unselectColor;
				keyboardButton.GetComponent<Text>().color = unselectColor;
				joystickButton.GetComponent<Text>().color = selectColor;
				// Only one player keeps the keyboard: if another player has it, this player drops
				// keyboard and mouse. Otherwise it keeps them alongside the joystick.
				if (OtherPlayerHaveKeyboardAssigned(player))
				{
					player.controllers.hasKeyboard = false;
					player.controllers.hasMouse = false;
				}
				FillAvalaibleJoystickList(player);
				if (player.controllers.Joysticks.Count <= 0)
				{
					// With no joystick, the dropdown falls back to its first entry and nothing is
					// tracked as current.
					joypadCombo.value = 0;
					currentJoystick = null;
				}
				else
				{
					joypadNameText.text = player.controllers.Joysticks[0].name;
					currentJoystick = player.controllers.Joysticks[0];
					// The player's first joystick is in the list, because joysticks the player
					// owns are always included.
					int value = avalaibleJoysticks.IndexOf(player.controllers.Joysticks[0]);
					joypadCombo.value = value;
				}
				joypadNameGameObject.SetActive(true);
				keyBindingHolder.SetActive(true);
				noControllerAssignedPanel.SetActive(false);
				controlTypeOrnement[0].SetActive(false);
				controlTypeOrnement[1].SetActive(true);
				controlTypeOrnement[2].SetActive(false);
			}
			break;
		}
		// Keyboard: granted if the player already has it, if nobody else has it, or if the current
		// holder also has a joystick. That holder then loses keyboard and mouse. A player who has
		// only the keyboard keeps it, and the request does nothing.
		case 0:
		{
			Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
			Player otherPlayerWitchKeyboard = GetOtherPlayerWitchKeyboard(player);
			if (player.controllers.hasKeyboard || (object)otherPlayerWitchKeyboard == null || ((object)otherPlayerWitchKeyboard != null && otherPlayerWitchKeyboard.controllers.joystickCount > 0))
			{
				controllerType = ControllerType.Keyboard;
				noControllerAssignement = false;
				noControllerButton.GetComponent<Text>().color = unselectColor;
				keyboardButton.GetComponent<Text>().color = selectColor;
				joystickButton.GetComponent<Text>().color = unselectColor;
				player.controllers.hasKeyboard = true;
				player.controllers.hasMouse = true;
				if ((object)otherPlayerWitchKeyboard != null)
				{
					otherPlayerWitchKeyboard.controllers.hasKeyboard = false;
					otherPlayerWitchKeyboard.controllers.hasMouse = false;
				}
				joypadNameGameObject.SetActive(false);
				keyBindingHolder.SetActive(true);
				noControllerAssignedPanel.SetActive(false);
				controlTypeOrnement[0].SetActive(false);
				controlTypeOrnement[1].SetActive(false);
				controlTypeOrnement[2].SetActive(true);
			}
			break;
		}
		}
		// After any branch, if no player holds the keyboard, player 0 gets keyboard and mouse
		// back, so this method never leaves them unowned.
		if (!OtherPlayerHaveKeyboardAssigned(null))
		{
			Player firstPlayer = ReInput.players.Players.Where((Player pl) => pl.id == 0).FirstOrDefault();
			firstPlayer.controllers.hasKeyboard = true;
			firstPlayer.controllers.hasMouse = true;
		}
		// Runs even when a branch made no change, so the images always match controllerType.
		ReinitKeyBindingImage();
	}

	/// <summary>
	/// Returns the first player in Rewired order, other than the one given, that holds the
	/// keyboard; returns null if there is none.
	/// </summary>
	private Player GetOtherPlayerWitchKeyboard(Player currentPlayer)
	{
		foreach (Player player in ReInput.players.Players)
		{
			if (player != currentPlayer && player.controllers.hasKeyboard)
			{
				return player;
			}
		}
		return null;
	}

	/// <summary>
	/// Passing null counts every player, which turns this into an "anyone has the keyboard" test.
	/// </summary>
	private bool OtherPlayerHaveKeyboardAssigned(Player currentPlayer)
	{
		foreach (Player player in ReInput.players.Players)
		{
			if (player != currentPlayer && player.controllers.hasKeyboard)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// First pass: the first joystick in system order that this player owns or that is unassigned.
	/// Second pass: the last joystick of another player who also holds the keyboard, since that
	/// player can still play with the keyboard.
	/// </summary>
	private Controller GetAssignableJoystick(Player currentPlayer)
	{
		for (int i = 0; i < ReInput.controllers.joystickCount; i++)
		{
			if (currentPlayer.controllers.ContainsController(ReInput.controllers.Joysticks[i]) || !ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[i]))
			{
				return ReInput.controllers.Joysticks[i];
			}
		}
		foreach (Player player in ReInput.players.Players)
		{
			if ((object)currentPlayer != player && player.controllers.hasKeyboard && player.controllers.joystickCount >= 1)
			{
				return player.controllers.Joysticks[player.controllers.joystickCount - 1];
			}
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the joystick list and the dropdown options with the same filter as
	/// GetAssignableJoystick, keeping both in one order.
	/// </summary>
	private void FillAvalaibleJoystickList(Player player)
	{
		avalaibleJoysticks.Clear();
		joypadCombo.ClearOptions();
		avalaibleJoysticks = new List<Joystick>();
		List<string> joystickNames = new List<string>();
		for (int i = 0; i < ReInput.controllers.joystickCount; i++)
		{
			if (player.controllers.ContainsController(ReInput.controllers.Joysticks[i]) || !ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[i]))
			{
				avalaibleJoysticks.Add(ReInput.controllers.Joysticks[i]);
			}
		}
		foreach (Joystick avalaibleJoystick in avalaibleJoysticks)
		{
			joystickNames.Add(avalaibleJoystick.name);
		}
		joypadCombo.AddOptions(joystickNames);
		joypadCombo.RefreshShownValue();
	}

	/// <summary>
	/// Reads the dropdown's current value rather than the argument, then swaps the tracked joystick
	/// for the chosen one on the current player.
	/// </summary>
	public void JoystickValueChanged(int newValue)
	{
		Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
		Joystick joystick = avalaibleJoysticks[joypadCombo.value];
		if ((object)joystick != null)
		{
			player.controllers.RemoveController(currentJoystick);
			player.controllers.AddController(joystick, true);
			currentJoystick = joystick;
		}
	}

	/// <summary>
	/// Starts listening for a new input for changeComp's action. In keyboard mode a second mapper
	/// listens on the mouse map at the same time, and whichever maps first ends both.
	/// </summary>
	public void ChangeInput(ChangeImgDependingOnAction changeComp, ActionElementMap actionToChange, ControllerMap myJoystickControllerMap, ControllerMap myKeyboardControllerMap, ControllerMap myMouseControllerMap)
	{
		// Non-axis actions use the full range; axis actions use the half given by
		// axisContribution. For example, isAxis with Pole.Negative gives AxisRange.Negative.
		AxisRange actionRange = ((!changeComp.isAxis) ? AxisRange.Full : ((changeComp.axisContribution == Pole.Positive) ? AxisRange.Positive : AxisRange.Negative));
		bool listenToMouse = false;
		// A null actionToChange adds a new binding instead of replacing one.
		if (actionToChange == null)
		{
			lastContext = new InputMapper.Context
			{
				actionId = changeComp.actionNeeded,
				controllerMap = ((controllerType == ControllerType.Joystick) ? myJoystickControllerMap : myKeyboardControllerMap),
				actionRange = actionRange,
				actionElementMapToReplace = null
			};
			if (controllerType == ControllerType.Keyboard)
			{
				listenToMouse = true;
				mouseLastContext = new InputMapper.Context
				{
					actionId = changeComp.actionNeeded,
					controllerMap = myMouseControllerMap,
					actionRange = actionRange,
					actionElementMapToReplace = null
				};
			}
			else
			{
				mouseLastContext = null;
			}
		}
		else
		{
			// The old binding is replaced only in the context whose map type matches it. If it
			// sits on a mouse button, the keyboard context replaces nothing and the mouse context
			// replaces it.
			lastContext = new InputMapper.Context
			{
				actionId = changeComp.actionNeeded,
				controllerMap = ((controllerType == ControllerType.Joystick) ? myJoystickControllerMap : myKeyboardControllerMap),
				actionRange = actionRange,
				actionElementMapToReplace = ((actionToChange.controllerMap.controllerType == controllerType) ? actionToChange : null)
			};
			if (controllerType == ControllerType.Keyboard)
			{
				listenToMouse = true;
				mouseLastContext = new InputMapper.Context
				{
					actionId = changeComp.actionNeeded,
					controllerMap = myMouseControllerMap,
					actionRange = actionRange,
					actionElementMapToReplace = ((actionToChange.controllerMap.controllerType == ControllerType.Mouse) ? actionToChange : null)
				};
			}
			else
			{
				mouseLastContext = null;
			}
		}
		inputMapper.Start(lastContext);
		if (listenToMouse)
		{
			mouseInputMapper.Start(mouseLastContext);
		}
		DisplayChooseKeyDialog();
	}

	public void ResetButtonDown()
	{
		Player player = ReInput.players.Players.Where((Player pl) => pl.id == currentPlayer).FirstOrDefault();
		// Restores the default maps for the current type; keyboard mode also resets the mouse
		// maps.
		player.controllers.maps.LoadDefaultMaps(controllerType);
		if (controllerType == ControllerType.Keyboard)
		{
			player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
		}
		RefreshKeyBindingImage();
		OnValidate();
	}

	/// <summary>
	/// Main mapper succeeded: both mappers stop. If the old binding lived in the mouse map, the
	/// main map only gained an element, so the old mouse element is deleted to avoid a double
	/// binding. For example, if jump was on a mouse button and the user pressed a key, the mouse
	/// entry goes away.
	/// </summary>
	private void InputMapper_InputMappedEvent(InputMapper.InputMappedEventData obj)
	{
		inputMapper.Stop();
		if ((object)mouseLastContext != null)
		{
			mouseInputMapper.Stop();
		}
		if (lastContext.actionElementMapToReplace == null && mouseLastContext != null && mouseLastContext.actionElementMapToReplace != null)
		{
			mouseLastContext.controllerMap.DeleteElementMap(mouseLastContext.actionElementMapToReplace.id);
		}
		RefreshKeyBindingImage();
		HideChooseKeyDialog();
		OnValidate();
	}

	/// <summary>
	/// Mirror of the main handler: when the mouse wins and the old binding was in the keyboard map,
	/// that keyboard element is deleted.
	/// </summary>
	private void InputMapperMouse_InputMappedEvent(InputMapper.InputMappedEventData obj)
	{
		inputMapper.Stop();
		mouseInputMapper.Stop();
		if (lastContext.actionElementMapToReplace != null && mouseLastContext.actionElementMapToReplace == null)
		{
			lastContext.controllerMap.DeleteElementMap(lastContext.actionElementMapToReplace.id);
		}
		RefreshKeyBindingImage();
		HideChooseKeyDialog();
		OnValidate();
	}

	/// <summary>
	/// On a conflict, both mappers stop first. Escape cancels; any other input takes over the
	/// conflicting binding.
	/// </summary>
	private void InputMapper_ConflictFoundEvent(InputMapper.ConflictFoundEventData obj)
	{
		if (obj.assignment.keyCode == KeyCode.Escape)
		{
			inputMapper.Stop();
			if ((object)mouseLastContext != null)
			{
				mouseInputMapper.Stop();
			}
			obj.responseCallback(InputMapper.ConflictResponse.Cancel);
			return;
		}
		inputMapper.Stop();
		if ((object)mouseLastContext != null)
		{
			mouseInputMapper.Stop();
		}
		obj.responseCallback(InputMapper.ConflictResponse.Replace);
	}

	private void InputMapperMouse_ConflictFoundEvent(InputMapper.ConflictFoundEventData obj)
	{
		if (obj.assignment.keyCode == KeyCode.Escape)
		{
			inputMapper.Stop();
			mouseInputMapper.Stop();
			obj.responseCallback(InputMapper.ConflictResponse.Cancel);
			return;
		}
		inputMapper.Stop();
		mouseInputMapper.Stop();
		obj.responseCallback(InputMapper.ConflictResponse.Replace);
	}

	/// <summary>
	/// Errors, cancels and stops all close the dialog with a delay; the null guard stops coroutines
	/// from stacking.
	/// </summary>
	private void InputMapper_ErrorEvent(InputMapper.ErrorEventData obj)
	{
		if (hideDialog == null)
		{
			hideDialog = StartCoroutine(HideChooseKeyDialog());
		}
	}

	private void InputMapper_CanceledEvent(InputMapper.CanceledEventData obj)
	{
		if (hideDialog == null)
		{
			hideDialog = StartCoroutine(HideChooseKeyDialog());
		}
	}

	private void InputMapper_StoppedEvent(InputMapper.StoppedEventData obj)
	{
		if (hideDialog == null)
		{
			hideDialog = StartCoroutine(HideChooseKeyDialog());
		}
	}

	/// <summary>
	/// The mouse mapper's end events need no handling, because closing the dialog hangs off the
	/// main mapper's events.
	/// </summary>
	private void InputMapperMouse_ErrorEvent(InputMapper.ErrorEventData obj)
	{
	}

	private void InputMapperMouse_CanceledEvent(InputMapper.CanceledEventData obj)
	{
	}

	private void InputMapperMouse_StoppedEvent(InputMapper.StoppedEventData obj)
	{
	}

	/// <summary>
	/// The conflict form restarts the main mapper and shows the retry text. In both forms a pending
	/// hide is cancelled, and cancel and menu interaction are blocked until the dialog closes.
	/// </summary>
	private void DisplayChooseKeyDialog(bool conflict = false)
	{
		if (conflict)
		{
			inputMapper.Start(lastContext);
		}
		if (hideDialog != null)
		{
			StopCoroutine(hideDialog);
			hideDialog = null;
		}
		canCancel = false;
		canvasGroup.interactable = false;
		chooseKeyDialogText.Term = ((!conflict) ? chooseKeyTerm : chooseKeyRetryTerm);
		chooseKeyDialog.SetActive(true);
		OnValidate();
	}

	private IEnumerator HideChooseKeyDialog()
	{
		// Realtime wait, so the dialog still closes while Time.timeScale is 0.
		yield return new WaitForSecondsRealtime(0.1f);
		canCancel = true;
		chooseKeyDialog.SetActive(false);
		canvasGroup.interactable = true;
	}

	/// <summary>
	/// Both mappers share one configuration. Conflicts are checked only against the current
	/// player's other bindings. Mouse X and Y movement is ignored, so moving the mouse never binds.
	/// Keys with modifiers are refused, and listening times out after 3 seconds.
	/// </summary>
	private void InitInputMapper()
	{
		inputMapper = new InputMapper();
		inputMapper.InputMappedEvent += InputMapper_InputMappedEvent;
		inputMapper.ConflictFoundEvent += InputMapper_ConflictFoundEvent;
		inputMapper.ErrorEvent += InputMapper_ErrorEvent;
		inputMapper.CanceledEvent += InputMapper_CanceledEvent;
		inputMapper.StoppedEvent += InputMapper_StoppedEvent;
		inputMapper.options.checkForConflictsWithAllPlayers = false;
		inputMapper.options.ignoreMouseXAxis = true;
		inputMapper.options.ignoreMouseYAxis = true;
		inputMapper.options.allowKeyboardKeysWithModifiers = false;
		inputMapper.options.timeout = 3f;
		inputMapper.options.checkForConflictsWithSelf = false;
		mouseInputMapper = new InputMapper();
		mouseInputMapper.InputMappedEvent += InputMapperMouse_InputMappedEvent;
		mouseInputMapper.ConflictFoundEvent += InputMapperMouse_ConflictFoundEvent;
		mouseInputMapper.ErrorEvent += InputMapperMouse_ErrorEvent;
		mouseInputMapper.CanceledEvent += InputMapperMouse_CanceledEvent;
		mouseInputMapper.StoppedEvent += InputMapperMouse_StoppedEvent;
		mouseInputMapper.options.checkForConflictsWithAllPlayers = false;
		mouseInputMapper.options.ignoreMouseXAxis = true;
		mouseInputMapper.options.ignoreMouseYAxis = true;
		mouseInputMapper.options.allowKeyboardKeysWithModifiers = false;
		mouseInputMapper.options.timeout = 3f;
		mouseInputMapper.options.checkForConflictsWithSelf = false;
	}

	/// <summary>
	/// For each active hardware slot, a non-AI player other than 0 that holds neither keyboard nor
	/// joystick is unpicked in PlayerUI and deactivated. The Rewired data and the game's mapping
	/// are then saved.
	/// </summary>
	public override void ApplyModification()
	{
		foreach (HardwareControllerAndInfo item in PlayerNetSpawner.ActiveHardwareController)
		{
			HardwareControllerAndInfo hard = item;
			// Checked on every pass: once an online session is down to one active hardware slot,
			// the remaining slots are left alone.
			if (PlayerNetSpawner.ActiveHardwareCount <= 1 && PlayerNetSpawner.isOnline)
			{
				break;
			}
			Player player = ReInput.players.Players.Where((Player pl) => pl.id == hard.index).FirstOrDefault();
			if (player.id != 0 && !hard.isAI && !player.controllers.hasKeyboard && player.controllers.joystickCount == 0)
			{
				// PvP modes pass the hardware index as the first argument; other modes pass the
				// slot's prefab index.
				if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning())
				{
					PlayerUI.GetPlayerUI().SetPlayerNotPreChoosed(hard.index, hard.index, false);
				}
				else
				{
					PlayerUI.GetPlayerUI().SetPlayerNotPreChoosed(PlayerNetSpawner.hardwareController[hard.index].playerprefabIndex, hard.index, false);
				}
				PlayerNetSpawner.DesactivateHardware(hard.index, false, false);
			}
		}
		ReInput.userDataStore.Save();
		GameOption.SaveControlMapping();
	}

	/// <summary>
	/// Reloads the saved Rewired data to drop unsaved rebinds. The images are redrawn only if no
	/// binding element already targets the current controller type.
	/// </summary>
	public override void ReinitModification()
	{
		ReInput.userDataStore.Load();
		bool refreshImages = true;
		foreach (KeyBindingElement keyBinding in keyBindingList)
		{
			if (keyBinding.changeImgCmp.controllerType == controllerType)
			{
				refreshImages = false;
			}
		}
		if (refreshImages)
		{
			RefreshKeyBindingImage();
		}
	}
}
