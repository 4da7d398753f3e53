/*
 * Drives the PC controls menu end to end: it builds the menu's UI by hand with every field the
 * menu reads, starts a key capture on a binding row, feeds key presses through the input host and
 * reads player 0's keyboard map back from Rewired. One test expects a key held by another action
 * to move to the new one, work as input at once, and come back after the default maps are reloaded
 * and the user data store loads the saved maps. The other expects Escape to end the capture with
 * no binding changed.
 */
using System.Linq;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Services.ServicesWorld;

namespace Services
{
    // Job 7: OptionPCControlsMenu remaps a key through Rewired's InputMapper, with its conflict
    // handling, and saves the maps.
    public class ControlsRemapTests
    {
        /// <summary>
        /// Puts a Text on the button's own object, for the player, joystick, keyboard and
        /// no-controller buttons.
        /// </summary>
        static Button TextButton(GameObject parent, string name)
        {
            Button button = Child<Button>(parent, name);
            button.gameObject.AddComponent<Text>();
            return button;
        }

        /// <summary>
        /// The root stays inactive while the fields are filled and is only activated at the end,
        /// followed by a step, so the menu's start-up code runs with every reference already set;
        /// the two binding rows are handed back for the tests to start captures on.
        /// </summary>
        static OptionPCControlsMenu BuildMenu(out KeyBindingElement jump, out KeyBindingElement attack)
        {
            new GameObject("InputVisual").AddComponent<InputVisual>();
            GameObject root = new GameObject("PCControls");
            root.SetActive(false);
            root.AddComponent<CanvasGroup>();
            OptionPCControlsMenu menu = root.AddComponent<OptionPCControlsMenu>();
            // Four entries in each array, one per player button and its two ornament images.
            menu.playersButton = new Button[4];
            menu.playersButtonOrnement1 = new Image[4];
            menu.playersButtonOrnement2 = new Image[4];
            for (int i = 0; i < 4; i++)
            {
                menu.playersButton[i] = TextButton(root, "Player" + i);
                menu.playersButtonOrnement1[i] = Child<Image>(root, "Ornament1_" + i);
                menu.playersButtonOrnement2[i] = Child<Image>(root, "Ornament2_" + i);
            }
            menu.joystickButton = TextButton(root, "Joystick");
            menu.keyboardButton = TextButton(root, "Keyboard");
            menu.noControllerButton = TextButton(root, "NoController");
            menu.controlTypeOrnement = new[] { new GameObject("None"), new GameObject("Pad"), new GameObject("Keys") };
            menu.keyBindingHolder = Child<Transform>(root, "Bindings").gameObject;
            menu.joypadNameGameObject = new GameObject("JoypadName");
            menu.noControllerAssignedPanel = new GameObject("NoControllerPanel");
            menu.joypadNameText = Child<Text>(root, "JoypadNameText");
            menu.joypadCombo = Child<Dropdown>(root, "JoypadCombo");
            menu.chooseKeyDialog = Child<Transform>(root, "ChooseKey").gameObject;
            menu.chooseKeyDialogText = menu.chooseKeyDialog.AddComponent<Localize>();
            menu.chooseKeyTerm = "UI/ChooseKey";
            jump = Binding(menu, "Jump", RewiredActionTable.Jump);
            attack = Binding(menu, "Attack", RewiredActionTable.Attack);
            root.SetActive(true);
            EngineHost.Step();
            return menu;
        }

        /// <summary>
        /// Adds a row under the binding holder and ties its image component to a Rewired action id;
        /// the tests expect ChangeInput on the Jump row to change Jump's keys.
        /// </summary>
        static KeyBindingElement Binding(OptionPCControlsMenu menu, string name, int action)
        {
            KeyBindingElement row = Child<KeyBindingElement>(menu.keyBindingHolder, name);
            row.changeImgCmp = row.gameObject.AddComponent<ChangeImgDependingOnAction>();
            row.changeImgCmp.actionNeeded = action;
            return row;
        }

        /// <summary>
        /// Reads the keys bound to an action in player 0's first keyboard map; an action with no
        /// binding gives an empty array, as the conflict test expects for Attack.
        /// </summary>
        static KeyCode[] KeysOf(int action)
        {
            ControllerMap map = ReInput.players.GetPlayer(0).controllers.maps.GetAllMaps().First(m => m.controllerType == ControllerType.Keyboard);
            return map.ElementMapsWithAction(action).Select(e => e.keyCode).ToArray();
        }

        /// <summary>
        /// A full press: down for one step, then up for one step, so the key is seen pressed and
        /// then released.
        /// </summary>
        static void Press(KeyCode key)
        {
            ReInput.HostPressKey(key);
            EngineHost.Step();
            ReInput.HostReleaseKey(key);
            EngineHost.Step();
        }

        [Fact]
        public void AKeyTakenFromAnotherActionIsRemappedAndSaved()
        {
            ServicesWorld.Reset();
            new GameObject("PlayerUI").AddComponent<PlayerUI>();
            KeyBindingElement jump, attack;
            OptionPCControlsMenu menu = BuildMenu(out jump, out attack);
            Assert.Equal(new[] { KeyCode.Space }, KeysOf(RewiredActionTable.Jump));

            jump.ChangeInput();
            Assert.True(menu.chooseKeyDialog.activeSelf);
            // While the capture dialog is open CanCancel is false; it is expected back to true
            // once the new key is taken.
            Assert.False(menu.CanCancel);
            // J is Attack's key: the conflict is answered by taking it over.
            Press(KeyCode.J);
            // Time runs on for 0.2 s before the maps are read, since the assertions below need the
            // capture to have ended.
            EngineHost.StepSeconds(0.2f);

            Assert.Equal(new[] { KeyCode.J }, KeysOf(RewiredActionTable.Jump));
            Assert.Empty(KeysOf(RewiredActionTable.Attack));
            Assert.False(menu.chooseKeyDialog.activeSelf);
            Assert.True(menu.CanCancel);
            // Pressing J must now trigger Jump by its action name, so the new binding is live in
            // the running input and not only in the map.
            ReInput.HostPressKey(KeyCode.J);
            EngineHost.Step();
            Assert.True(ReInput.players.GetPlayer(0).GetButtonDown("Jump"));
            ReInput.HostReleaseKey(KeyCode.J);
            EngineHost.Step();

            menu.ApplyModification();
            // Applying also stores 1 under keyboardPlayer1; -1 is only the value GetInt returns
            // when the key is absent.
            Assert.Equal(1, PlayerPrefs.GetInt("keyboardPlayer1", -1));
            // The saved maps come back over the defaults.
            ReInput.players.GetPlayer(0).controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            Assert.Equal(new[] { KeyCode.Space }, KeysOf(RewiredActionTable.Jump));
            ReInput.userDataStore.Load();
            Assert.Equal(new[] { KeyCode.J }, KeysOf(RewiredActionTable.Jump));
        }

        [Fact]
        public void EscapeCancelsTheCaptureAndKeepsTheBinding()
        {
            ServicesWorld.Reset();
            new GameObject("PlayerUI").AddComponent<PlayerUI>();
            KeyBindingElement jump, attack;
            OptionPCControlsMenu menu = BuildMenu(out jump, out attack);

            attack.ChangeInput();
            Press(KeyCode.Escape);
            EngineHost.StepSeconds(0.2f);

            // Attack still has J, its key in this setup, and Escape stays on MenuCancel, so the
            // key that ended the capture was bound to nothing new.
            Assert.Equal(new[] { KeyCode.J }, KeysOf(RewiredActionTable.Attack));
            Assert.Equal(new[] { KeyCode.Escape }, KeysOf(RewiredActionTable.MenuCancel));
            Assert.False(menu.chooseKeyDialog.activeSelf);
        }
    }
}
