using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Menus
{
    // What the menu and level scenes would hold for the menu jobs, built in code: the UI root
    // with its menu manager, an event system, the time manager.
    static class MenuWorld
    {
        // A fresh world, with the game's statics that outlive EngineHost.Reset put back.
        public static void Reset()
        {
            TestWorld.Reset();
            PauseManager.IsPaused = false;
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.MainMenu;
        }

        public static EventSystem AddEventSystem()
        {
            return new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        // The HUD and menu root with its menu manager; the pause menu holds one button.
        public static PlayerUI AddPlayerUI()
        {
            GameObject root = new GameObject("PlayerUI");
            PlayerUI ui = root.AddComponent<PlayerUI>();
            ui.menuManager = root.AddComponent<MenuManager>();
            ui.pauseMenu = AddMenu(root.transform, "PauseMenu", "Resume");
            return ui;
        }

        // An inactive menu panel with one button per name.
        public static GameObject AddMenu(Transform parent, string name, params string[] buttons)
        {
            GameObject menu = new GameObject(name);
            menu.transform.SetParent(parent);
            foreach (string b in buttons)
            {
                GameObject button = new GameObject(b);
                button.transform.SetParent(menu.transform);
                button.AddComponent<UnityEngine.UI.Button>();
            }
            menu.SetActive(false);
            return menu;
        }

        // A new object under `parent`.
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        // Boots to the menu scene, which holds the game mode menu with its Adventure button and camera
        // target, and returns that menu.
        public static GameModeMenu BootToGameModeMenu()
        {
            GameModeMenu menu = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                GameObject canvas = new GameObject("MenuCanvas");
                menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
                menu.gameModeMenuObject = AddMenu(canvas.transform, "GameModeButtons", "Adventure");
                menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
            });
            LoadingWorld.BootTo(LoadingWorld.Menu);
            return menu;
        }

        // Presses an action of player 0 for one frame, then releases it.
        public static void Press(string action)
        {
            ReInput.HostPress(0, action);
            EngineHost.Step();
            ReInput.HostRelease(0, action);
            EngineHost.Step();
        }
    }
}
