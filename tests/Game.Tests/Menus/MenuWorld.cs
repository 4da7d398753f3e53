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

        // A versus map: its PvpSystem in `mode` with the countdown prefab, `fill` adding what the
        // map holds beside it before the system wakes.
        public static void RegisterArena(string scene, GlobalGameplayManager.GameMode mode, GameObject countdown, System.Action<PvpSystem> fill = null)
        {
            EngineHost.RegisterScene(scene, () =>
            {
                GameObject go = new GameObject("PvpSystem");
                go.SetActive(false);
                PvpSystem system = go.AddComponent<PvpSystem>();
                LoadingWorld.FillSerialized(system, 0);
                system.mapGameMode = mode;
                system.countdownBundle = new BundleReference { prefab = countdown };
                fill?.Invoke(system);
                go.SetActive(true);
            });
        }

        // The HUD's versus results screen with the winner's name; the end's slow motion lasts a second.
        public static void AddPvpEndOfGame(PlayerUI ui)
        {
            ui.pvpData.pvp_EndOfGame = AddMenu(ui.transform, "PvpEndOfGame", "PlayAgain");
            ui.pvpData.pvp_WinnerName = LoadingWorld.Child<TMPro.TextMeshProUGUI>(ui.pvpData.pvp_EndOfGame, "Winner");
            SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.slowMotionDuration = 1f;
        }

        // The first `count` local players with their heroes, each on a team of its own, as the player
        // chooser leaves them.
        public static void ChooseLocalHeroes(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerNetSpawner.hardwareController[i].SetActive(true);
                PlayerNetSpawner.hardwareController[i].pvpData.team = i;
                PlayerNetSpawner.hardwareController[i].playerprefabIndex = i;
                PlayerNetSpawner.hardwareController[i].playerSubTypeIndex = PlayerSubType.Normal;
            }
            PlayerNetSpawner.PvP_PlayerChoiceDone = true;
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
