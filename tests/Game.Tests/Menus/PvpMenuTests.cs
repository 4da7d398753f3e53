using System.Linq;
using UnityEngine;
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
            MenuWorld.RegisterArena("PvpArena", GlobalGameplayManager.GameMode.PvP, MenuWorld.Countdown());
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
        public void FirstPlayerTakingTheHeroShownAndTheSecondAnotherBothSpawnInTheChosenMap()
        {
            LoadingWorld.Reset();
            LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0), Players.PlayerBuilder.PlayerPrefab(1) };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            MenuWorld.RegisterArena("PvpArena", GlobalGameplayManager.GameMode.PvP, MenuWorld.Countdown(), system => MenuWorld.AddSpawnPoints(2));
            LoadingWorld.Build(LoadingWorld.Menu);
            // The HUD's four controllers, each with its prefab, of which it makes the icon.
            PlayerUI ui = LoadingWorld.UI;
            ui.controllerUIData = new ControllerUIData[4];
            for (int i = 0; i < 4; i++)
            {
                ui.controllerUIData[i] = new ControllerUIData { livesPrefab = EngineHost.CreatePrefab("Lives" + i) };
            }
            EngineHost.StepSeconds(6f);
            SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration = 60f;   // as the options leave it

            GameObject go = new GameObject("PvpMenu");
            go.SetActive(false);
            Pvp_Menu menu = go.AddComponent<Pvp_Menu>();
            LoadingWorld.FillSerialized(menu, 0);
            PvP_PlayerChooser chooser = MenuWorld.AddPlayerChooser(menu, LoadingWorld.Heroes.Length);
            ui.pvpData.pvp_PlayerChooser = chooser;   // as the versus menu's Init leaves it
            go.SetActive(true);
            // Two local players, the map and its mode, as the map chooser leaves them.
            PlayerNetSpawner.hardwareController[1].SetActive(true);
            chooser.destination = new Destination { scene = "PvpArena" };
            SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.PvP, true);

            menu.Activate_PVP_PlayerChooser(true);
            // P1 validates the hero shown, its creature, colour and team; P2 steps to the next hero,
            // validates it, its creature and colour, steps to the next team and validates it.
            for (int i = 0; i < 4; i++)
            {
                MenuWorld.Press("MenuValidate");
            }
            MenuWorld.Tilt(1, "Move Horizontal");
            for (int i = 0; i < 3; i++)
            {
                MenuWorld.Press("MenuValidate", 1);
            }
            MenuWorld.Tilt(1, "Move Horizontal");
            MenuWorld.Press("MenuValidate", 1);
            Assert.All(chooser.perPlayerData.Take(2), slot => Assert.Equal(PvP_PlayerChooser.PerPlayerData.ChoosingState.ready, slot.choosingState));

            chooser.EffectiveStartGame();
            EngineHost.StepSeconds(10f);

            Assert.Equal("PvpArena", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.NotNull(PlayerNetSpawner.hardwareController[0].spawnedPlayer);
            Assert.NotNull(PlayerNetSpawner.hardwareController[1].spawnedPlayer);
        }

        // With no controller active when the chooser opens, the first slot is turned on, and the
        // first player picks through it as usual.
        [Fact]
        public void WithNoActiveControllerTheFirstPlayerPicksThroughTheSlotTurnedOnForIt()
        {
            LoadingWorld.Reset();
            LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0) };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.UI.controllerUIData = new ControllerUIData[4];
            for (int i = 0; i < 4; i++)
            {
                LoadingWorld.UI.controllerUIData[i] = new ControllerUIData { livesPrefab = EngineHost.CreatePrefab("Lives" + i) };
            }
            EngineHost.StepSeconds(6f);
            GameObject go = new GameObject("PvpMenu");
            go.SetActive(false);
            Pvp_Menu menu = go.AddComponent<Pvp_Menu>();
            LoadingWorld.FillSerialized(menu, 0);
            PvP_PlayerChooser chooser = MenuWorld.AddPlayerChooser(menu, 1);
            LoadingWorld.UI.pvpData.pvp_PlayerChooser = chooser;
            go.SetActive(true);
            foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.hardwareController)
            {
                hard.SetActive(false);
            }
            SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.PvP, true);

            menu.Activate_PVP_PlayerChooser(true);
            for (int i = 0; i < 4; i++)
            {
                MenuWorld.Press("MenuValidate");
            }
            Assert.True(PlayerNetSpawner.hardwareController[0].activated);
            Assert.Equal(PvP_PlayerChooser.PerPlayerData.ChoosingState.ready, chooser.perPlayerData[0].choosingState);
        }
    }
}
