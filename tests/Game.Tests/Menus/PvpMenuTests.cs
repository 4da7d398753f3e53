using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 24: the local versus menu starts the match: once the players are chosen and the fight's
    // intro is over, the player chooser has the menu load the chosen map, and the mode begins there.
    public class PvpMenuTests
    {
        [Fact]
        public void ChooserLoadsTheChosenMapAndStartsTheVersusMode()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            GameObject countdown = EngineHost.CreatePrefab("Countdown321");
            countdown.AddComponent<Animator>();
            countdown.AddComponent<CanvasGroup>();
            MenuWorld.RegisterArena("PvpArena", GlobalGameplayManager.GameMode.PvP, countdown);
            LoadingWorld.BootTo(LoadingWorld.Menu);
            SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration = 60f;   // as the options leave it

            GameObject go = new GameObject("PvpMenu");
            go.SetActive(false);
            Pvp_Menu menu = go.AddComponent<Pvp_Menu>();
            LoadingWorld.FillSerialized(menu, 0);
            menu.pvpPlayerChooserCmp = LoadingWorld.Child<PvP_PlayerChooser>(go, "PlayerChooser");
            menu.pvpPlayerChooserCmp.gameObject.AddComponent<CanvasGroup>();
            menu.pvpPlayerChooserCmp.enabled = false;
            menu.pvpPlayerChooserCmp.pvpMenu = menu;
            menu.pvpPlayerChooserCmp.perPlayerData = new PvP_PlayerChooser.PerPlayerData[4];
            for (int i = 0; i < 4; i++)
            {
                menu.pvpPlayerChooserCmp.perPlayerData[i] = new PvP_PlayerChooser.PerPlayerData();
            }
            menu.pvpPlayerChooserCmp.allPossibleControlled = new[] { new PvP_PlayerChooser.ControlledPortraitAndData { controlledAssetBundleName = "creature" } };
            // The map chooser, its per-frame reading of the menu buttons left off: the buttons are called.
            PvP_LevelChoose levels = LoadingWorld.Child<PvP_LevelChoose>(go, "LevelChoose");
            levels.enabled = false;
            levels.pvpMenu = menu;
            levels.playerChooser = menu.pvpPlayerChooserCmp;
            levels.LevelChooseFadePanel = levels.gameObject.AddComponent<CanvasGroup>();
            levels.connectedPlayersUI = LoadingWorld.Child<ConnectedPlayersUI>(levels.gameObject, "ConnectedPlayers");
            levels.connectedPlayersUI.gameObject.SetActive(false);
            levels.lockCam = LoadingWorld.Child<LockCameraActivable>(levels.gameObject, "LockCam");
            levels.lockCam.gameObject.SetActive(false);
            levels.allPossibleDestination = new[] { new Destination { scene = "Other" }, new Destination { scene = "PvpArena" } };
            levels.allDestinationGameMode = new[] { GlobalGameplayManager.GameMode.PvP, GlobalGameplayManager.GameMode.PvP };
            menu.levelChooseCmp = levels;
            go.SetActive(true);
            // Two local players on two teams, as the chooser leaves them.
            PlayerNetSpawner.hardwareController[1].SetActive(true);
            PlayerNetSpawner.hardwareController[1].pvpData.team = 1;
            PlayerNetSpawner.hardwareController[0].pvpData.team = 0;

            levels.OnMapChanged(1);
            levels.OnConfirmButtonDown_Map();
            levels.LoadPlayerChoose(true, false);
            EngineHost.StepSeconds(4f);
            Assert.Equal("PvpArena", menu.pvpPlayerChooserCmp.destination.scene);
            Assert.Same(menu.pvpPlayerChooserCmp.gameObject, LoadingWorld.UI.menuManager.currentMenu);
            Assert.False(levels.gameObject.activeSelf);

            menu.pvpPlayerChooserCmp.EffectiveStartGame();
            EngineHost.StepSeconds(6f);

            Assert.NotNull(SingletonNoEdit<PvpSystem>.singleton);
            Assert.Equal("PvpArena", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(GlobalGameplayManager.GameMode.PvP, SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode());
            Assert.Equal(3, PlayerNetSpawner.hardwareController[0].pvpData.lives);
        }

        [Fact]
        public void PlayerChooserOpensWithTwoControllersEachChoosingItsHero()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            LoadingWorld.Build(LoadingWorld.Menu);
            // The HUD's four controllers, each with its prefab, of which it makes the icon.
            PlayerUI ui = LoadingWorld.UI;
            ui.controllerUIData = new ControllerUIData[4];
            for (int i = 0; i < 4; i++)
            {
                ui.controllerUIData[i] = new ControllerUIData { livesPrefab = EngineHost.CreatePrefab("Lives" + i) };
            }
            EngineHost.StepSeconds(6f);

            GameObject go = new GameObject("PvpMenu");
            go.SetActive(false);
            Pvp_Menu menu = go.AddComponent<Pvp_Menu>();
            LoadingWorld.FillSerialized(menu, 0);
            GameObject panel = MenuWorld.AddMenu(go.transform, "PlayerChooser");
            panel.AddComponent<CanvasGroup>();
            PvP_PlayerChooser chooser = panel.AddComponent<PvP_PlayerChooser>();
            LoadingWorld.FillSerialized(chooser, 0);
            chooser.pvpMenu = menu;
            chooser.onlineTimerText = LoadingWorld.Child<Text>(panel, "OnlineTimer");
            chooser.readyObject = LoadingWorld.Child<Animator>(panel, "Ready");
            chooser.teamInfoObject = LoadingWorld.ChildTransform(panel, "TeamInfo").gameObject;
            chooser.pressToAddAi = LoadingWorld.ChildTransform(panel, "PressToAddAi").gameObject;
            chooser.pvpChooserSceneObject = LoadingWorld.ChildTransform(panel, "ChooserScene").gameObject;
            LoadingWorld.Child<CameraTargetEditor>(chooser.pvpChooserSceneObject, "CameraTarget");
            chooser.slotSelectionIconPrefab = EngineHost.CreatePrefab("SlotIcon");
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
                chooser.perPlayerData[i] = slot;
            }
            menu.pvpPlayerChooserCmp = chooser;
            go.SetActive(true);
            // Two local players, as the map chooser leaves them.
            PlayerNetSpawner.hardwareController[1].SetActive(true);

            menu.Activate_PVP_PlayerChooser(true);
            Assert.Same(panel, ui.menuManager.currentMenu);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(PvP_PlayerChooser.PerPlayerData.ChoosingState.ChoosingPlayer, chooser.perPlayerData[i].choosingState);
                Assert.Equal("P" + (i + 1), chooser.perPlayerData[i].title.text);
                Assert.False(chooser.perPlayerData[i].pressToJoin.activeSelf);
            }
            Assert.Equal(PvP_PlayerChooser.PerPlayerData.ChoosingState.Empty, chooser.perPlayerData[2].choosingState);
        }
    }
}
