/*
 * Boots the loader world into a menu scene built in code, then drives GameModeMenu and MenuManager
 * through button clicks, input presses and stepped frames. The scene builder sets the static menu
 * and button fields when the loader loads the scene, so every test that uses them calls BootToMenu
 * first. The tests check which menu is current, that the credits additional menu opens and closes,
 * that quitting happens only after confirmation, and which button is selected. The
 * GenericMenuCustom test stands alone and only resets the world before building its menu object.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 6: the main menu behind the title (begun behind the closed gate: the menu scene is loaded
    // directly) and its sub-menus.
    public class MainMenuTests
    {
        /// <summary>
        /// Written by BuildMenuScene during the boot's scene load; each boot replaces them.
        /// </summary>
        static GameModeMenu menu;
        static Button creditsButton, quitButton, extraButton;

        // The menu scene: GameModeMenu with its panels and buttons wired as the scene wires them.
        static void BuildMenuScene()
        {
            // Runs when the loader loads the menu scene, not when it is registered.
            GameObject canvas = new GameObject("MenuCanvas");
            menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
            // Each button's object is named after its label, and the code below looks buttons up
            // by those names with Find.
            menu.gameModeMenuObject = MenuWorld.AddMenu(canvas.transform, "GameModeButtons", "Adventure", "Extras", "Quit");
            // The quit test reads this CanvasGroup's interactable flag after the confirmation
            // window is cancelled.
            menu.gameModeMenuObject.AddComponent<CanvasGroup>();
            menu.gameModeMenuObject.SetActive(true);
            // AddMenu leaves the extras panel inactive until the manager shows it.
            menu.extraMenu = MenuWorld.AddMenu(canvas.transform, "ExtraButtons", "Credits", "Skins", "Scrolls");
            menu.extraMenu.AddComponent<CanvasGroup>();
            menu.userInfoUI = new GameObject("UserInfo");
            menu.userInfoUI.transform.SetParent(canvas.transform);
            menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
            GameObject window = EngineHost.CreatePrefab("ConfirmWindow");
            window.AddComponent<InGameConfirmWindow>();
            menu.confirmationWindowPrefab = window;
            extraButton = menu.gameModeMenuObject.transform.Find("Extras").GetComponent<Button>();
            // The button listeners are added in code, as the scene's event data would add them.
            extraButton.onClick.AddListener(menu.GoToExtraMenu);
            quitButton = menu.gameModeMenuObject.transform.Find("Quit").GetComponent<Button>();
            quitButton.onClick.AddListener(menu.ExitGame);
            creditsButton = menu.extraMenu.transform.Find("Credits").GetComponent<Button>();
            creditsButton.onClick.AddListener(menu.LoadCredits);
        }

        /// <summary>
        /// Order matters: Reset clears state, the scene builder is registered under the menu's
        /// name, and Build queues that scene. The current menu is cleared before stepping, and
        /// after six seconds the game mode buttons are shown explicitly.
        /// </summary>
        static void BootToMenu()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, BuildMenuScene);
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.UI.menuManager.currentMenu = null;
            EngineHost.StepSeconds(6f);
            LoadingWorld.UI.menuManager.ShowMenu(menu.gameModeMenuObject);
        }

        [Fact]
        public void CreditsOpenFromTheExtrasAndCancelGoesBackToThem()
        {
            BootToMenu();
            // The credits menu is registered after the boot, because it is appended to the UI
            // object that Build creates.
            CreditsMenuUI credits = LoadingWorld.AddAdditionalMenu<CreditsMenuUI>(AdditionalMenuData.AdditionalMenuType.Credits);

            extraButton.onClick.Invoke();
            EngineHost.Step();
            Assert.Same(menu.extraMenu, LoadingWorld.UI.menuManager.currentMenu);
            creditsButton.onClick.Invoke();
            // Two frames pass before the open menu is read.
            EngineHost.Step(2);
            CreditsMenuUI open = LoadingWorld.UI.GetCurrentAdditionalMenu as CreditsMenuUI;
            Assert.NotNull(open);
            // The credits menu keeps a reference to the GameModeMenu's object.
            Assert.Same(menu.gameObject, open.MainMenuReference);

            MenuWorld.Press("MenuCancel");
            // Cancel closes credits; after three seconds the extras panel is current again and the
            // user info object is active.
            EngineHost.StepSeconds(3f);
            Assert.False(LoadingWorld.UI.IsInAdditionalMenu);
            Assert.Same(menu.extraMenu, LoadingWorld.UI.menuManager.currentMenu);
            Assert.True(menu.userInfoUI.activeSelf);
        }

        [Fact]
        public void QuitAsksFirstAndQuitsOnlyWhenConfirmed()
        {
            BootToMenu();

            // The first press only opens the confirmation window. Cancelling it leaves
            // QuitRequested false and the buttons interactable, and a second press followed by
            // validate quits.
            quitButton.onClick.Invoke();
            EngineHost.StepSeconds(1f);
            InGameConfirmWindow window = Object.FindObjectOfType<InGameConfirmWindow>();
            Assert.NotNull(window);
            MenuWorld.Press("MenuCancel");
            Assert.False(EngineHost.QuitRequested);
            Assert.True(menu.gameModeMenuObject.GetComponent<CanvasGroup>().interactable);

            quitButton.onClick.Invoke();
            EngineHost.StepSeconds(1f);
            MenuWorld.Press("MenuValidate");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void MenuManagerGoesBackToTheLastMenuAndKeepsASelection()
        {
            BootToMenu();
            var manager = LoadingWorld.UI.menuManager;
            extraButton.onClick.Invoke();
            EngineHost.Step();
            // Showing the extras panel selects its first button, Credits.
            Assert.Equal("Credits", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            // The selected button goes away: the manager selects again inside the current menu.
            creditsButton.gameObject.SetActive(false);
            EngineHost.Step();
            Assert.Equal("Skins", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);

            // ShowLastMenu goes back to the game mode buttons and hides the extras panel.
            manager.ShowLastMenu();
            Assert.Same(menu.gameModeMenuObject, manager.currentMenu);
            Assert.False(menu.extraMenu.activeSelf);
        }
    
        [Fact]
        public void GenericMenuMovesBetweenItsFieldsWithTheStickAndValidatesTheCurrentOne()
        {
            MenuWorld.Reset();
            GameObject go = new GameObject("GenericMenu");
            // The object stays inactive while its field data is set, so the menu's Awake sees
            // complete data.
            go.SetActive(false);
            GenericMenuCustom generic = go.AddComponent<GenericMenuCustom>();
            // Three fields, each with its own selected marker and validated marker.
            var selected = new ToggleActivable[3];
            var validated = new ToggleActivable[3];
            generic.menuFieldData = new GenericMenuCustom.MenuFieldData[3];
            for (int i = 0; i < 3; i++)
            {
                selected[i] = go.AddComponent<ToggleActivable>();
                validated[i] = go.AddComponent<ToggleActivable>();
                // Leaving a field deactivates its marker, as the menu's own unselect activables would.
                var unselect = go.AddComponent<UnselectMarker>();
                unselect.marker = selected[i];
                generic.menuFieldData[i] = new GenericMenuCustom.MenuFieldData
                {
                    toActivateOnSelect = new Activable[] { selected[i] },
                    toActivateOnUnselect = new Activable[] { unselect },
                    toActivateOnValidate = new Activable[] { validated[i] },
                };
            }
            generic.toActivateOnAnyValidation = new Activable[0];
            generic.DeactivateOnAnyValidation = new Activable[0];
            go.SetActive(true);
            // Half a second after activation, the first field is selected.
            EngineHost.StepSeconds(0.5f);
            Assert.True(selected[0].activated);

            // Left from the first field wraps round to the last one.
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", -1f);
            EngineHost.Step();
            // The axis is pushed to -1 for one frame and then released; waiting 0.3 s before the
            // checks lets the move settle.
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(0.3f);
            Assert.False(selected[0].activated);
            Assert.True(selected[2].activated);

            MenuWorld.Press("MenuValidate");
            // Validation reaches only the current field, index 2.
            Assert.True(validated[2].activated);
            Assert.False(validated[0].activated);
        }

        // An unselect activable: turns its field's marker off.
        class UnselectMarker : Activable
        {
            public ToggleActivable marker;

            public override void Activate()
            {
                if (marker)
                {
                    marker.Deactivate();
                }
            }

            public override void Deactivate()
            {
            }
        }
    }
}
