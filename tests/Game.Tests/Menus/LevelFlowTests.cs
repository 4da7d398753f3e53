/*
 * Covers three ways an adventure level is entered or unlocked. A LoadLevelButton hides the menu it
 * sits under and loads its level. A LoadSceneActivable with no scene name loads its checkpoint's
 * scene and writes that scene and checkpoint into the save. An UnlockLevel PlayMaker action marks
 * only its own checkpoint as activated and writes the save file.
 */
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 9: adventure level flow: buttons and activables that load a level or a checkpoint, and
    // the unlocking of levels in the save.
    public class LevelFlowTests
    {
        [Fact]
        public void LoadLevelButtonHidesItsMenuAndLoadsItsLevel()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("Level4", () => new GameObject("LevelContent"));
            LoadingWorld.BootTo(LoadingWorld.Menu);
            GameObject menu = new GameObject("LevelList");
            LoadLevelButton button = new GameObject("Level4Button").AddComponent<LoadLevelButton>();
            // Parented under the menu, which is the object the click is expected to hide.
            button.transform.SetParent(menu.transform);
            button.toLoad = "Level4";

            button.OnClick();
            EngineHost.StepSeconds(6f);
            Assert.False(menu.activeSelf);
            Assert.NotNull(GameObject.Find("LevelContent"));
            Assert.Equal(CustomSceneManager.MapType.GameMap, CustomSceneManager.currentMapType);
            // Besides the level content, the scene must count as a game map and the loader must
            // report the load finished.
            Assert.True(LoadingWorld.Loader.loaded);
        }

        [Fact]
        public void LoadSceneActivableWithoutASceneLoadsItsCheckpoint()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("Level5", () => new GameObject("LevelContent"));
            LoadingWorld.BootTo(LoadingWorld.Menu);
            LoadSceneActivable activable = new GameObject("Exit").AddComponent<LoadSceneActivable>();
            activable.type = LoadType.MapSelector;
            // With toLoad empty the activable falls back to checkPointToLoad.
            activable.toLoad = string.Empty;
            activable.checkPointToLoad = new Destination { scene = "Level5", checkpointID = 2, descriptor = "Level5_2" };
            // Off, so the checkpoint loads directly with no end-of-level stats in between.
            activable.triggerEndOfLevelStats = false;

            activable.Activate();
            EngineHost.StepSeconds(6f);
            Assert.Equal("Level5", SaveManager.GetSavedData().savedGameValues.scene);
            Assert.Equal(2, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.NotNull(GameObject.Find("LevelContent"));
        }

        [Fact]
        public void UnlockLevelActionUnlocksOnlyItsCheckpointAndSaves()
        {
            LoadingWorld.Reset();
            Destination first = new Destination { scene = "Level6", checkpointID = 0, descriptor = "Level6_0" };
            Destination next = new Destination { scene = "Level7", checkpointID = 0, descriptor = "Level7_0" };
            GlobalParam.CheckPointsList.checkPoints.Add(first);
            // Both checkpoints are registered, so the later assert can show the first one stayed
            // locked.
            GlobalParam.CheckPointsList.checkPoints.Add(next);
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            LoadingWorld.BootTo(LoadingWorld.Menu);
            Assert.False(SaveManager.GetSavedData().savedCheckPointValues.IsActivated(next));
            string saveFile = System.IO.Path.Combine(Application.persistentDataPath, "Normal_save_game_0.gd");
            // The save file is deleted first so that its existence at the end proves the action
            // wrote it.
            System.IO.File.Delete(saveFile);

            var fsm = new GameObject("LevelEnd").AddComponent<PlayMakerFSM>();
            // The Destination is built anew with the same values as next. saveGameAfter asks the
            // action to write the save.
            fsm.Fsm.AddState("Unlock", new UnlockLevel { toUnlock = new Destination { scene = "Level7", checkpointID = 0, descriptor = "Level7_0" }, saveGameAfter = true });
            EngineHost.Step(3);
            Assert.True(SaveManager.GetSavedData().savedCheckPointValues.IsActivated(next));
            Assert.False(SaveManager.GetSavedData().savedCheckPointValues.IsActivated(first));
            // The file check waits one more second after the unlock is visible in memory.
            EngineHost.StepSeconds(1f);
            Assert.True(System.IO.File.Exists(saveFile));
        }
    }
}
