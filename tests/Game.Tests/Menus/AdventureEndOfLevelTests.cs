/*
 * Runs an adventure level to its end and checks the ranking on the end-of-level screen.
 * BuildScreen wires the screen's phases, stat panel and rank display by hand. The test boots the
 * menu, registers a level with four coins, adds the screen as the LevelEnd menu and puts a C rank
 * for that level in the save. It then loads the level, credits the first player with all four
 * coins and opens the menu. An S rank, the coin text, a single S entry in the save and a paused
 * game are expected.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 22: the adventure end-of-level screen ranks the run and keeps the best rank in the save.
    public class AdventureEndOfLevelTests
    {
        static GameObject Child(GameObject parent, string name)
        {
            // Creates an empty named object under parent and returns it for further components.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        // The end-of-level screen prefab: phases, the per-player stat panel and the rank display.
        internal static void BuildScreen(AdventureEndOfLevel screen)
        {
            GameObject root = screen.gameObject;
            screen.phase1Object = Child(root, "Phase1");
            screen.phase2Object = Child(root, "Phase2");
            screen.phaseTransitionEffect = Child(root, "Transition");
            screen.phaseTransitionEffectAnimator = screen.phaseTransitionEffect.AddComponent<Animator>();
            screen.continuePanel = Child(root, "Continue").AddComponent<CanvasGroup>();
            screen.normalCharacterFolder = Child(root, "Characters");
            screen.cartoonCharacterFolder = Child(root, "CartoonCharacters");
            // The stat panel is made as a prefab and handed over through levelStatUIPrefab. Its
            // Text fields are what the test reads back, such as the coins text.
            GameObject stat = EngineHost.CreatePrefab("PlayerStat");
            EndOfLevelStatUI statUI = stat.AddComponent<EndOfLevelStatUI>();
            statUI.playerNameRef = Child(stat, "Name").AddComponent<Text>();
            statUI.playerDeathRef = Child(stat, "Deaths").AddComponent<Text>();
            statUI.playerKillHandler = Child(stat, "Kills");
            statUI.playerKillRef = statUI.playerKillHandler.AddComponent<Text>();
            statUI.playerCoinsRef = Child(stat, "Coins").AddComponent<Text>();
            statUI.playerTimeRef = Child(stat, "Time").AddComponent<Text>();
            screen.levelStatUIPrefab = stat;
            screen.levelStatUIParent = Child(root, "Stats").transform;
            // Four ranking positions are filled by the loop, each a named child of the screen.
            screen.LevelStatRankingPos = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                screen.LevelStatRankingPos[i] = Child(root, "Rank" + i).transform;
            }
            screen.globalCoin = Child(root, "GlobalCoins");
            screen.globalCoinText = screen.globalCoin.AddComponent<Text>();
            screen.globalRankImage = Child(root, "GlobalRank").AddComponent<Image>();
            screen.globalRankText = screen.globalRankImage.gameObject.AddComponent<Localize>();
            screen.phase1RankObjectNormal = Child(screen.phase1Object, "RankNormal");
            screen.phase1RankImageNormal = screen.phase1RankObjectNormal.AddComponent<Image>();
            screen.phase1RankObjectCartoon = Child(screen.phase1Object, "RankCartoon");
            screen.phase1RankImageCartoon = screen.phase1RankObjectCartoon.AddComponent<Image>();
            // Four sprite slots are left empty and paired with four rank colours.
            screen.rankImage = new Sprite[4];
            screen.rankColor = new[] { Color.green, Color.yellow, Color.gray, Color.red };
        }

        [Fact]
        public void PerfectRunRanksSAndReplacesAWorseRankInTheSave()
        {
            LoadingWorld.Reset();
            var heroes = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // Plain stand-ins for the heroes: the screen shows an empty figure for a hero
                // without a graphic.
                heroes[i] = EngineHost.CreatePrefab("Hero" + i);
            }
            LoadingWorld.Heroes = heroes;
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("RankLevel", () => new GameObject("RankLevelContent"));
            LevelDescriptor descriptor = LoadingWorld.AddLevel("RankLevel");
            // The level holds four coins, so collecting four later means collecting every coin.
            descriptor.collectibleCoinCount = 4;
            LoadingWorld.Build(LoadingWorld.Menu);
            BuildScreen(LoadingWorld.AddAdditionalMenu<AdventureEndOfLevel>(AdditionalMenuData.AdditionalMenuType.LevelEnd));
            // Six seconds let the menu scene finish loading before the save is touched.
            EngineHost.StepSeconds(6f);
            // Seeds a worse rank for this level, so the final Single check proves the S rank
            // replaced that entry instead of adding a second one.
            SaveManager.GetSavedData().savedGameValues.rankPerScene.Add(new SceneRank { scene = "RankLevel", rank = (int)AdventureEndOfLevel.Rank.C });
            CustomSceneManager.CompleteLoadScene("RankLevel");
            EngineHost.StepSeconds(6f);
            GlobalGameplayManager gameplay = SingletonMagic<GlobalGameplayManager>.singleton;
            // Confirms the loaded level is the one described above, whose coin count the rank is
            // measured against.
            Assert.Same(descriptor, gameplay.adventureBehavior.CurrentLevelDescriptor);

            // Every coin, no death, quick: the best run there is.
            PlayerNetSpawner.ActiveHardwareController[0].perMapStatistics.CoinCollected(4);
            gameplay.adventureBehavior.DisplayEndOfLevelMenu(null);
            EngineHost.Step(3);
            // The screen opened is the one built with BuildScreen and registered for LevelEnd.
            AdventureEndOfLevel screen = (AdventureEndOfLevel)LoadingWorld.UI.GetCurrentAdditionalMenu;
            Assert.Equal(AdventureEndOfLevel.Rank.S, screen.playerStat[0].GlobalRank);
            Assert.Equal("4", screen.playerStat[0].playerStatCmpt.playerCoinsRef.text);
            Assert.Equal((int)AdventureEndOfLevel.Rank.S, Assert.Single(SaveManager.GetSavedData().savedGameValues.rankPerScene, r => r.scene == "RankLevel").rank);
            // Showing the end-of-level screen leaves the game paused.
            Assert.True(PauseManager.IsPaused);
        }
    }
}
