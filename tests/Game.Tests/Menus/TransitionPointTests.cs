/*
 * This test walks a spawned player into a level's exit trigger and follows the end of the level.
 * The level holds ground, checkpoint 0 and an exit whose destination is MapLevel2's checkpoint.
 * The menu gets the end-of-level screen from AdventureEndOfLevelTests.BuildScreen and the map
 * selector from MapSelectionTests.BuildSelector. The test checks that spawning and pausing are
 * held off first, then that the screen opens with the next map set. The destination checkpoint is
 * activated in the save only after both phases, once the map selector shows.
 */
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 9: the exit of a level: TransitionPoint takes the players who walk in out of the level,
    // waits for the others, then shows the end of level with the next level as its destination.
    public class TransitionPointTests
    {
        [Fact]
        public void PlayerWalkingIntoTheExitLeavesAndTheEndOfLevelOpensForTheNextLevel()
        {
            LoadingWorld.Reset();
            // The game's four heroes: the first a playable one, the others as the end-of-level screen shows them.
            LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0), EngineHost.CreatePrefab("Hero1"), EngineHost.CreatePrefab("Hero2"), EngineHost.CreatePrefab("Hero3") };
            Destination next = new Destination { scene = "MapLevel2", checkpointID = 0, descriptor = "MapLevel2_0" };
            TransitionPoint exit = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("MapLevel1", () =>
            {
                Players.PlayerBuilder.Ground(0f);
                Players.PlayerBuilder.CheckPoint(0, 5f);
                GameObject go = new GameObject("Exit");
                // The 2 by 4 trigger centred at (20, 1) spans x 19 to 21 and y -1 to 3. The player
                // is later moved to (20, 0), which is inside it.
                go.transform.position = new Vector3(20f, 1f, 0f);
                go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 4f);
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                exit = go.AddComponent<TransitionPoint>();
                exit.destination = next;
                exit.endOfLevelStats = false;
            });
            LoadingWorld.AddLevel("MapLevel1");
            foreach (string scene in new[] { "MapLevel1", "MapLevel2", "MapLevel3" })
            {
                // All three levels' checkpoints are registered, MapLevel2's with the same scene,
                // ID and descriptor as next.
                GlobalParam.CheckPointsList.checkPoints.Add(new Destination { scene = scene, checkpointID = 0, descriptor = scene + "_0" });
            }
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.Child<PlayerOverrideAnimationManager>(LoadingWorld.Loader.transform.parent.gameObject, "PlayerOverrideAnimationManager");
            AdventureEndOfLevel screen = LoadingWorld.AddAdditionalMenu<AdventureEndOfLevel>(AdditionalMenuData.AdditionalMenuType.LevelEnd);
            AdventureEndOfLevelTests.BuildScreen(screen);
            screen.phase2CamTarget = LoadingWorld.ChildTransform(screen.gameObject, "Phase2CamTarget").gameObject;
            MapSelectionTests.BuildSelector(LoadingWorld.AddAdditionalMenu<AdventureMapSelection>(AdditionalMenuData.AdditionalMenuType.MapSelector));
            EngineHost.StepSeconds(6f);
            CustomSceneManager.CompleteLoadScene("MapLevel1");
            EngineHost.StepSeconds(8f);
            Custom2DController player = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.NotNull(player);

            player.transform.position = new Vector3(20f, 0f, 0f);
            EngineHost.Step(3);
            // Within three frames the player has been taken out, spawning is off and pausing is
            // barred. The screen is not open yet.
            Assert.Empty(PlayerNetSpawner.SpawnedPlayers);
            Assert.False(PlayerNetSpawner.canSpawnPlayer);
            Assert.False(LoadingWorld.UI.canPause);
            Assert.False(LoadingWorld.UI.IsInAdditionalMenu);

            EngineHost.StepSeconds(1f);
            Assert.True(LoadingWorld.UI.canPause);
            Assert.IsType<AdventureEndOfLevel>(LoadingWorld.UI.GetCurrentAdditionalMenu);
            Assert.Same(next, SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.NextMapDestination);
            // At this point the destination is only set as the next map. Its checkpoint is not yet
            // activated in the save.
            Assert.False(SaveManager.GetSavedData().savedCheckPointValues.IsActivated(next));

            // Through the screen's two phases (their animations' events), then on to the map selector.
            SaveManager.GetSavedData().savedGameValues.needToDisplaySkinTutorial = false;
            screen = (AdventureEndOfLevel)LoadingWorld.UI.GetCurrentAdditionalMenu;
            // The two phase calls replace the animation events that would normally advance the
            // screen.
            screen.EnableContinueOnPhase1();
            MenuWorld.Press("MenuValidate");
            screen.EffectiveChangeToPhase2();
            EngineHost.StepSeconds(1f);
            MenuWorld.Press("MenuValidate");
            EngineHost.StepSeconds(6f);
            Assert.IsType<AdventureMapSelection>(LoadingWorld.UI.GetCurrentAdditionalMenu);
            Assert.True(SaveManager.GetSavedData().savedCheckPointValues.IsActivated(next));
        }
    }
}
