using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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

        // The versus menu's player chooser panel as the menu scene holds it: its four slots, one
        // portrait per hero, one creature, and the prefabs of the markers and of the colour and
        // team menus. It becomes the menu's chooser.
        public static PvP_PlayerChooser AddPlayerChooser(Pvp_Menu menu, int heroes)
        {
            GameObject panel = AddMenu(menu.transform, "PlayerChooser");
            panel.AddComponent<CanvasGroup>();
            PvP_PlayerChooser chooser = panel.AddComponent<PvP_PlayerChooser>();
            LoadingWorld.FillSerialized(chooser, 0);
            chooser.pvpMenu = menu;
            chooser.onlineTimerText = LoadingWorld.Child<Text>(panel, "OnlineTimer");
            chooser.readyObject = LoadingWorld.Child<Animator>(panel, "Ready");
            chooser.portraitObject = LoadingWorld.Child<CanvasGroup>(panel, "Portraits");
            chooser.teamInfoObject = LoadingWorld.ChildTransform(panel, "TeamInfo").gameObject;
            chooser.pressToAddAi = LoadingWorld.ChildTransform(panel, "PressToAddAi").gameObject;
            chooser.pvpChooserSceneObject = LoadingWorld.ChildTransform(panel, "ChooserScene").gameObject;
            LoadingWorld.Child<CameraTargetEditor>(chooser.pvpChooserSceneObject, "CameraTarget");
            chooser.slotSelectionIconPrefab = EngineHost.CreatePrefab("SlotIcon");
            chooser.allPossiblePlayers = new PvP_PlayerChooser.PlayerPortraitAndData[heroes];
            for (int i = 0; i < heroes; i++)
            {
                chooser.allPossiblePlayers[i] = new PvP_PlayerChooser.PlayerPortraitAndData { iconPos = LoadingWorld.ChildTransform(panel, "Portrait" + i), playerName = "", data = new PvP_PlayerChooser.PlayerIndexAndSubType { index = i } };
            }
            chooser.allPossibleControlled = new[] { new PvP_PlayerChooser.ControlledPortraitAndData { controlledAssetBundleName = "creature" } };
            chooser.playerSelectionPrefab = EngineHost.CreatePrefab("PlayerSelection");
            chooser.playerSelectionPrefab.AddComponent<Animator>();
            for (int i = 0; i < 4; i++)
            {
                LoadingWorld.ChildTransform(chooser.playerSelectionPrefab, "Corner" + i);
            }
            chooser.playerSelectionVisualPrefab = EngineHost.CreatePrefab("PlayerSelectionVisual");
            chooser.selectedControlledIconPrefab = EngineHost.CreatePrefab("ControlledIcon");
            chooser.selectedControlledIconPrefab.AddComponent<Image>();
            chooser.colorSelectionPrefab = EngineHost.CreatePrefab("ColorSelection");
            PvP_PlayerChooser_ColorChoose colors = chooser.colorSelectionPrefab.AddComponent<PvP_PlayerChooser_ColorChoose>();
            colors.allButtons = new GameObject[4];
            colors.allColors = new Image[4];
            colors.unlockImages = new Image[4];
            for (int i = 0; i < 4; i++)
            {
                colors.allButtons[i] = LoadingWorld.Child<Animator>(chooser.colorSelectionPrefab, "Colour" + i).gameObject;
                colors.allColors[i] = LoadingWorld.Child<Image>(colors.allButtons[i], "Colour");
                colors.unlockImages[i] = LoadingWorld.Child<Image>(colors.allButtons[i], "Lock");
            }
            chooser.teamSelectionPrefab = EngineHost.CreatePrefab("TeamSelection");
            PvP_PlayerChooser_TeamChoose teams = chooser.teamSelectionPrefab.AddComponent<PvP_PlayerChooser_TeamChoose>();
            teams.selector = EngineHost.CreatePrefab("TeamSelector");
            teams.selector.AddComponent<Image>();
            teams.allTexts = new Text[4];
            for (int i = 0; i < 4; i++)
            {
                teams.allTexts[i] = LoadingWorld.Child<Text>(chooser.teamSelectionPrefab, "Team" + i);
            }
            chooser.perPlayerData = new PvP_PlayerChooser.PerPlayerData[4];
            for (int i = 0; i < 4; i++)
            {
                PvP_PlayerChooser.PerPlayerData slot = new PvP_PlayerChooser.PerPlayerData();
                LoadingWorld.FillSerialized(slot, 1);
                GameObject slotObject = LoadingWorld.ChildTransform(panel, "Slot" + i).gameObject;
                slot.title = LoadingWorld.Child<Text>(slotObject, "Title");
                slot.title.gameObject.SetActive(false);
                slot.playerName = LoadingWorld.Child<Text>(LoadingWorld.ChildTransform(slotObject, "NamePanel").gameObject, "Name");
                slot.pressToJoin = LoadingWorld.ChildTransform(slotObject, "PressToJoin").gameObject;
                slot.readyIcon = LoadingWorld.ChildTransform(slotObject, "ReadyIcon").gameObject;
                slot.slotPosition = LoadingWorld.ChildTransform(slotObject, "SlotPosition");
                slot.previsualisationPosition = LoadingWorld.ChildTransform(chooser.pvpChooserSceneObject, "Previsualisation" + i).gameObject;
                slot.ColorChoosePosition = LoadingWorld.ChildTransform(slotObject, "ColorChoose");
                slot.ControlledIconPosition = LoadingWorld.ChildTransform(slotObject, "ControlledIcon");
                chooser.perPlayerData[i] = slot;
            }
            menu.pvpPlayerChooserCmp = chooser;
            return chooser;
        }

        // Presses an action of a player (0 by default) for one frame, then releases it.
        public static void Press(string action, int player = 0)
        {
            ReInput.HostPress(player, action);
            EngineHost.Step();
            ReInput.HostRelease(player, action);
            EngineHost.Step();
        }

        // Pushes an axis of a player fully to the positive side for one frame, then lets it go.
        public static void Tilt(int player, string axis)
        {
            ReInput.HostSetAxis(player, axis, 1f);
            EngineHost.Step();
            ReInput.HostSetAxis(player, axis, 0f);
            EngineHost.Step();
        }

        // The versus fight's 3-2-1 countdown prefab.
        public static GameObject Countdown()
        {
            GameObject countdown = EngineHost.CreatePrefab("Countdown321");
            countdown.AddComponent<Animator>();
            countdown.AddComponent<CanvasGroup>();
            return countdown;
        }

        // A versus map's ground and its players' spawn points (tagged PVPRespawnPlayer1, 2, ...), 10 apart.
        public static void AddSpawnPoints(int count)
        {
            Players.PlayerBuilder.Ground(0f);
            for (int i = 0; i < count; i++)
            {
                new GameObject("Spawn" + (i + 1)) { tag = "PVPRespawnPlayer" + (i + 1) }.transform.position = new Vector3(i * 10f - 5f, 0f, 0f);
            }
        }
    }
}
