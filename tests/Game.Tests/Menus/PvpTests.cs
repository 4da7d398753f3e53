/*
 * These tests drive the versus modes through the test host. Each opens with LoadingWorld.Reset,
 * registers its scenes, boots or builds the menu, switches GlobalGameplayManager's mode and
 * completes an arena load, then steps simulated time and reads the outcome. The outcome comes from
 * the PlayerUI end-of-game panel, from each controller's pvpData, or from BonusManager.allBonuses.
 * The players, the gameplay manager and the bonus list live in statics and singletons shared
 * across tests, so the reset has to come before anything else.
 */
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 24: a local versus match: PvpSystem starts the mode in its map, PvPBehavior gives each
    // player its lives, and when one team has none left the match ends on the results screen.
    // The players' spawning and deaths are stood in for (the spawned heroes are the Players part's).
    public class PvpTests
    {
        [Fact]
        public void MatchEndsWhenOneTeamIsOutOfLivesAndNamesTheWinner()
        {
            // The menu scene needs no builder. The arena is registered in PvP mode with the
            // countdown prefab. The end-of-game panel is added to the UI before the match starts,
            // so its activeSelf can be checked both before and after the match ends.
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            MenuWorld.RegisterArena("Arena", GlobalGameplayManager.GameMode.PvP, MenuWorld.Countdown());
            LoadingWorld.BootTo(LoadingWorld.Menu);
            PlayerUI ui = LoadingWorld.UI;
            MenuWorld.AddPvpEndOfGame(ui);
            GlobalGameplayManager gameplay = SingletonMagic<GlobalGameplayManager>.singleton;

            // Two local players on two teams, as the player chooser leaves them.
            HardwareControllerAndInfo second = PlayerNetSpawner.hardwareController[1];
            // Activating controller slot 1 makes a second local player. Teams 1 and 0 put the two
            // players on opposing sides.
            second.SetActive(true);
            second.pvpData.team = 1;
            PlayerNetSpawner.hardwareController[0].pvpData.team = 0;
            // The mode is changed before the arena load completes. The 6 seconds of stepping that
            // follow carry the arena through its countdown into the match.
            gameplay.ChangeGameMode(GlobalGameplayManager.GameMode.PvP);
            CustomSceneManager.CompleteLoadScene("Arena", false);
            EngineHost.StepSeconds(6f);
            Assert.Equal(GlobalGameplayManager.GameMode.PvP, gameplay.GetCurrentGameMode());
            // No lives option is chosen in this test, so 3 is the count each player starts with in
            // this setup. The third test shows the count following livesPerPlayer instead.
            Assert.Equal(3, PlayerNetSpawner.hardwareController[0].pvpData.lives);
            Assert.Equal(3, second.pvpData.lives);
            Assert.False(ui.pvpData.pvp_EndOfGame.activeSelf);

            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;   // the heroes are in
            second.pvpData.lives = 0;                                        // team 1 lost its last life
            // The 8 seconds give the match time to find team 1 empty and open the results panel.
            // The winner text must name team 0 and leave out team 1.
            EngineHost.StepSeconds(8f);
            Assert.True(ui.pvpData.pvp_EndOfGame.activeSelf);
            Assert.Contains("Team 0", ui.pvpData.pvp_WinnerName.text);
            Assert.DoesNotContain("Team 1", ui.pvpData.pvp_WinnerName.text);
            // Time scale is back at 1 once the panel shows, so the results screen does not leave
            // the game frozen or slowed.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void BonusSpawnerPutsABonusAtASpawnPointOnceTheFightIsOnAndAnotherWhenItIsTaken()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            GameObject bonusPrefab = EngineHost.CreatePrefab("BonusLife");
            BonusSpawner spawner = null;
            // This builder runs when BonusArena loads. The spawner's object is kept inactive while
            // its fields are filled and only activated at the end. Unity's Awake and OnEnable for
            // the new component therefore run with the spawn point, bonus list and respawn times
            // already set. Setting both respawn bounds to 2 removes any spread from the delay.
            EngineHost.RegisterScene("BonusArena", () =>
            {
                // A BonusManager sits in the scene next to the spawner. The spawned bonuses are
                // read back through BonusManager.allBonuses.
                new GameObject("BonusManager").AddComponent<BonusManager>();
                GameObject go = new GameObject("BonusSpawner");
                go.SetActive(false);
                spawner = go.AddComponent<BonusSpawner>();
                spawner.bonusRespawnTimeMin = 2;
                spawner.bonusRespawnTimeMax = 2;
                Transform point = new GameObject("SpawnPoint").transform;
                point.position = new Vector3(4f, 2f, 0f);
                spawner.spawnPositions = new[] { point };
                // A single entry with weight 1, so every spawn picks the BonusLife prefab.
                spawner.bonusList = new[] { new WeightedBonus { bonus = new BundleReference { prefab = bonusPrefab }, weight = 1 } };
                go.SetActive(true);
            });
            LoadingWorld.BootTo(LoadingWorld.Menu);
            SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.PvP);
            CustomSceneManager.CompleteLoadScene("BonusArena", false);
            EngineHost.StepSeconds(6f);

            // The flag is still false here. Fifteen seconds past the countdown still give no
            // bonus, so spawning waits on it.
            EngineHost.StepSeconds(15f);
            Assert.Empty(BonusManager.allBonuses);    // nobody in the fight yet
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;          // the heroes are in
            // With the flag set, 11 seconds give nothing and 2 more, 13 in all, give exactly one
            // bonus. The first bonus therefore comes between 11 and 13 seconds after the fight
            // starts, much later than the 2-second respawn time.
            EngineHost.StepSeconds(11f);
            Assert.Empty(BonusManager.allBonuses);
            EngineHost.StepSeconds(2f);
            GameObject bonus = Assert.Single(BonusManager.allBonuses);
            // The only spawn point is at (4, 2, 0), so the bonus must stand exactly there.
            Assert.Equal(new Vector3(4f, 2f, 0f), bonus.transform.position);

            // Deactivating the bonus marks it taken. The 2.5-second wait is longer than the fixed
            // 2-second respawn time.
            bonus.SetActive(false);                                                  // taken by a player
            EngineHost.StepSeconds(2.5f);
            // The b && check uses Unity's object-to-bool conversion, so destroyed entries in the
            // list are skipped instead of throwing.
            Assert.Contains(BonusManager.allBonuses, b => b && b.activeSelf);
        }

        [Fact]
        public void OptionsSnapTheRulesToTheirChoicesAndTheMatchUsesTheChosenLives()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            LoadingWorld.BootTo(LoadingWorld.Menu);
            PvPBehavior pvp = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior;
            // 4 is set deliberately because it is not among the chooser's values 1, 3 and 5.
            pvp.livesPerPlayer = 4;
            GameObject go = new GameObject("PvpOptions");
            // The options object stays inactive while it is wired. Activating it at the end is
            // what applies the choices to pvpBehavior.
            go.SetActive(false);
            PvpOptions options = go.AddComponent<PvpOptions>();
            options.maxLivesChooser = LoadingWorld.Child<ValueChooser>(go, "Lives");
            options.maxLivesChooser.allPossibleValues = new float[] { 1, 3, 5 };
            options.maxLivesChooser.gameObject.AddComponent<UnityEngine.UI.Button>();
            options.maxTimeChooser = LoadingWorld.Child<ValueChooser>(go, "Time");
            options.maxTimeChooser.allPossibleValues = new float[] { 60, 120, 180 };
            options.titleLocalize = LoadingWorld.Child<I2.Loc.Localize>(go, "Title");
            options.descriptionLocalize = LoadingWorld.Child<I2.Loc.Localize>(go, "Description");
            options.valueDescriptionLocalize = LoadingWorld.Child<I2.Loc.Localize>(go, "ValueDescription");
            options.valueDescriptionLayout = options.valueDescriptionLocalize.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
            options.valueImage = LoadingWorld.Child<UnityEngine.UI.Image>(go, "ValueImage");
            options.valueButton = LoadingWorld.Child<UnityEngine.UI.Button>(go, "ValueButton").gameObject;
            options.valueDescriptionInfo = new[] { new PvpOptions.DescriptionInfo { valueDescriptionTerm = "Options/Lives" } };
            // The mode is given before activation, so the options apply to PvP when the object is
            // enabled.
            options.SetDesiredMode(GlobalGameplayManager.GameMode.PvP);

            // 4 lies exactly between 3 and 5. The tie goes to the lower value, 3. The time limit
            // ends up at the chooser's smallest entry, 60, and is compared to three decimal
            // places.
            go.SetActive(true);
            // 4 lives is not offered: the nearest choice below wins the tie; no time limit becomes the shortest one.
            Assert.Equal(3, pvp.livesPerPlayer);
            Assert.Equal(60.99f, pvp.maxGameDuration, 3);

            // SetNextValue moves the lives chooser from 3 to the next entry, 5. The assert right
            // after SetActive(false) shows the value has reached livesPerPlayer by the time the
            // object is disabled.
            options.maxLivesChooser.SetNextValue();
            go.SetActive(false);
            Assert.Equal(5, pvp.livesPerPlayer);
            // HardwarePVPInit is what copies livesPerPlayer into a controller's lives. Afterwards
            // controller 0 holds 5.
            PvPBehavior.HardwarePVPInit();
            Assert.Equal(5, PlayerNetSpawner.hardwareController[0].pvpData.lives);
        }

        [Fact]
        public void RunnerEndsAtItsTimeLimitAndNamesTheTeamsOfThePlayersStillIn()
        {
            LoadingWorld.Reset();
            // Three playable heroes for the three local players. A plain prefab fills the fourth
            // hero slot.
            LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0), Players.PlayerBuilder.PlayerPrefab(1), Players.PlayerBuilder.PlayerPrefab(2), EngineHost.CreatePrefab("Hero3") };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            // The Runner arena gets its own countdown prefab, with an Animator playing a 321Go
            // state and a CanvasGroup, instead of MenuWorld.Countdown().
            GameObject countdown = EngineHost.CreatePrefab("Countdown321");
            RuntimeAnimatorController countdownAnimation = new RuntimeAnimatorController();
            countdownAnimation.AddState("321Go", 3f, false, "Countdown");
            countdown.AddComponent<Animator>().runtimeAnimatorController = countdownAnimation;
            countdown.AddComponent<CanvasGroup>();
            MenuWorld.RegisterArena("RunnerMap", GlobalGameplayManager.GameMode.Runner, countdown, system =>
            {
                system.spawnPoints = new Transform[3];
                for (int i = 0; i < 3; i++)
                {
                    // Spawn points are tagged PVPRespawnPlayer1 to 3. i * 5 - 5 places them at x =
                    // -5, 0 and 5, each 1 unit above the ground at height 0.
                    system.spawnPoints[i] = new GameObject("Spawn" + i) { tag = "PVPRespawnPlayer" + (i + 1) }.transform;
                    system.spawnPoints[i].position = new Vector3(i * 5f - 5f, 1f, 0f);
                }
                Players.PlayerBuilder.Ground(0f);
                new GameObject("GlobalAbilitySet").AddComponent<GlobalAbilitySet>();
            });
            // Build is used rather than BootTo, so a RunnerBehavior can be attached to the
            // gameplay manager before any time is stepped.
            LoadingWorld.Build(LoadingWorld.Menu);
            GlobalGameplayManager gameplay = SingletonMagic<GlobalGameplayManager>.singleton;
            gameplay.runnerBehavior = LoadingWorld.Child<RunnerBehavior>(gameplay.gameObject, "RunnerBehavior");
            // The behaviour is added disabled, with a 20-second limit.
            gameplay.runnerBehavior.enabled = false;
            gameplay.runnerBehavior.maxGameDuration = 20f;   // as the match options leave it
            EngineHost.StepSeconds(6f);
            PlayerUI ui = LoadingWorld.UI;
            MenuWorld.AddPvpEndOfGame(ui);

            // Three local players with their heroes, each on a team of its own.
            MenuWorld.ChooseLocalHeroes(3);
            gameplay.ChangeGameMode(GlobalGameplayManager.GameMode.Runner);
            CustomSceneManager.CompleteLoadScene("RunnerMap", false);
            EngineHost.StepSeconds(8f);
            // Unlike the first two tests, the heroes really spawn here. The flag is set by the
            // game, not by the test.
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);

            // Player 3 falls out of the race; two teams are still in, so it goes on to its end.
            Custom2DController third = PlayerNetSpawner.hardwareController[2].spawnedPlayer;
            // The damage is the current life plus one, so the hit is lethal whatever life the hero
            // has.
            third.HealthManager.EffectiveApplyDamage(third.HealthManager.CurrentLife + 1f, null);
            EngineHost.StepSeconds(6f);
            Assert.True(third.IsDead);
            // Player 3 is dead, yet the panel stays closed, because teams 0 and 1 still have
            // players in the race.
            Assert.False(ui.pvpData.pvp_EndOfGame.activeSelf);

            // Twenty more seconds carry the race past its 20-second limit. The winners are the
            // teams of the players still standing, 0 and 1, and not team 2.
            EngineHost.StepSeconds(20f);
            Assert.True(ui.pvpData.pvp_EndOfGame.activeSelf);
            Assert.Contains("Team 0", ui.pvpData.pvp_WinnerName.text);
            Assert.Contains("Team 1", ui.pvpData.pvp_WinnerName.text);
            Assert.DoesNotContain("Team 2", ui.pvpData.pvp_WinnerName.text);
        }
    }
}
