/*
 * Exercises the save flow on real files in the persistent data folder. Data is written through
 * SaveManager and read back by a later SaveManager after the statics are reset; the files
 * themselves are checked with DataContractSerializer. Around this it covers the temp copy and its
 * completion flag, a save that cannot be read, demo mode and the backup slot. It also covers the
 * PlayMaker save actions and which checkpoint is kept per scene. Several calls finish over later
 * frames, so each is followed by EngineHost steps before files or data are read.
 */
using System.IO;
using System.Runtime.Serialization;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Services
{
    // Job 8: SaveManager with PcSaver writes Normal_save_game_0.gd under the persistent data path and
    // reads it back, with its temp-file-and-flag recovery, the reset of a corrupt save, backups,
    // demo mode, and the PlayMaker save actions.
    public class SaveTests
    {
        /// <summary>
        /// Writes a whole AllSavedData with only the coin count set, in the same serializer format
        /// the tests read back, so it can stand for a file left by an earlier run.
        /// </summary>
        static void WriteSave(string path, int coins)
        {
            AllSavedData data = new AllSavedData();
            data.savedGameValues.coinsCount = coins;
            using (FileStream file = File.Create(path))
            {
                new DataContractSerializer(typeof(AllSavedData)).WriteObject(file, data);
            }
        }

        // A new run of the program on the same save folder: the statics of the last run are gone.
        static void RestartOn(string folder)
        {
            // Reset comes first, so the path set next holds after it and the same folder still has
            // the first run's files.
            ServicesWorld.Reset();
            EngineHost.PersistentDataPath = folder;
        }

        [Fact]
        public void ProgressSavedInOneRunIsLoadedInTheNext()
        {
            ServicesWorld.Reset();
            // The folder is kept so the second run can be pointed back at the same files.
            string folder = EngineHost.PersistentDataPath;
            ServicesWorld.StartSaveManager();
            Assert.True(SaveManager.InitDone);
            // The first start finds no save: it writes a fresh one.
            Assert.True(File.Exists(ServicesWorld.SavePath()));

            AllSavedData data = SaveManager.GetSavedData();
            data.savedGameValues.coinsCount = 42;
            // A Level1 checkpoint, later read back through MostAdvancedCheckPointInScene.
            data.savedGameValues.checkPointPerScene.Add(new Destination { scene = "Level1", checkpointID = 3 });
            data.optionsGameValues.musicVolume = -10f;
            data.abilitiesHardSaveValues.globalAbilities.SetGlobalAbility(AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash, true);
            AchievementData achievement = new AchievementData { achievementName = AchievementName.WallJump, uniqueName = "WallJump" };
            data.AchievementSaveData.SetDone(achievement);
            // The write finishes over frames, so two steps run before the restart.
            SaveManager.SaveNormalSave();
            EngineHost.Step(2);

            RestartOn(folder);
            // The mixer and PlayerUI are in place before SaveManager starts, and the three steps
            // let the load finish; the saved music volume of -10 is then expected on the mixer.
            var mixer = ServicesWorld.AddAudioManager();
            new GameObject("PlayerUI").AddComponent<PlayerUI>();
            new GameObject("SaveManager").AddComponent<SaveManager>();
            EngineHost.Step(3);

            AllSavedData loaded = SaveManager.GetSavedData();
            Assert.Equal(42, loaded.savedGameValues.coinsCount);
            Assert.Equal(3, SaveManager.MostAdvancedCheckPointInScene("Level1").checkpointID);
            // The options of the save are applied as it loads.
            float music;
            Assert.True(mixer.GetFloat("Music", out music));
            Assert.Equal(-10f, music);
            Assert.True(loaded.AchievementSaveData.IsDone(achievement));
            // The achievement is expected done but not sent, so the two flags are saved apart.
            Assert.False(loaded.AchievementSaveData.IsSent(achievement));
            // Level scripts read the abilities back through a PlayMaker action.
            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            FsmBool airDash = fsm.FsmVariables.Add(new FsmBool("AirDash"));
            // GetSavedAbilities is expected to report airDash, which was stored above through
            // SetGlobalAbility.
            fsm.Fsm.AddState("Read", new GetSavedAbilities { storeResult = airDash });
            EngineHost.Step();
            Assert.True(airDash.Value);
            // A normal save and load leaves no temp copy behind.
            Assert.False(File.Exists(folder + Path.DirectorySeparatorChar + "Normal_TEMP_0.gd"));
        }

        [Theory]
        [InlineData(true, 7)]   // the temp copy was whole (its flag exists): it is the newer data
        [InlineData(false, 5)]  // no flag: the temp copy is a partial write and is dropped
        public void AnInterruptedSaveIsRecoveredFromItsTempCopyOnlyWhenFlagged(bool flagged, int expectedCoins)
        {
            ServicesWorld.Reset();
            string dir = Application.persistentDataPath + Path.DirectorySeparatorChar;
            // The main save holds 5 coins and the temp copy 7; the flag file decides which one
            // StartSaveManager keeps, 7 when flagged and 5 when not.
            WriteSave(dir + "Normal_save_game_0.gd", 5);
            WriteSave(dir + "Normal_TEMP_0.gd", 7);
            if (flagged)
            {
                File.Create(dir + "Normal_CompleteSavesTemp_0").Dispose();
            }

            ServicesWorld.StartSaveManager();

            Assert.Equal(expectedCoins, SaveManager.GetSavedData().savedGameValues.coinsCount);
            Assert.False(File.Exists(dir + "Normal_TEMP_0.gd"));
            // Both recovery files are gone either way.
            Assert.False(File.Exists(dir + "Normal_CompleteSavesTemp_0"));
        }

        [Fact]
        public void AFlaggedTempCopyThatCannotBeReadLeavesTheSaveInPlace()
        {
            ServicesWorld.Reset();
            string dir = Application.persistentDataPath + Path.DirectorySeparatorChar;
            WriteSave(dir + "Normal_save_game_0.gd", 5);
            // Flagged as complete, but the temp copy is not a valid save.
            File.WriteAllText(dir + "Normal_TEMP_0.gd", "<AllSavedData>not a save");
            File.Create(dir + "Normal_CompleteSavesTemp_0").Dispose();

            PcSaver saver = new GameObject("Saver").AddComponent<PcSaver>();
            // The call's enumerator is advanced once with MoveNext, which is where the exception
            // is expected; the main save must still exist afterwards.
            Assert.ThrowsAny<System.Exception>(() => saver.SaveFromTemp(new SavePaths("Normal"), new AccessToken()).MoveNext());
            Assert.True(File.Exists(dir + "Normal_save_game_0.gd"));

            // Starting up after the failure keeps the 5-coin save and removes the bad temp copy.
            ServicesWorld.StartSaveManager();

            Assert.Equal(5, SaveManager.GetSavedData().savedGameValues.coinsCount);
            Assert.False(File.Exists(dir + "Normal_TEMP_0.gd"));
        }

        [Fact]
        public void ACorruptSaveIsReplacedByAFreshOne()
        {
            ServicesWorld.Reset();
            // Unreadable text written in place of the save.
            File.WriteAllText(ServicesWorld.SavePath(), "<AllSavedData>not a save");

            ServicesWorld.StartSaveManager();

            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.coinsCount);
            using (FileStream file = File.OpenRead(ServicesWorld.SavePath()))
            {
                AllSavedData rewritten = (AllSavedData)new DataContractSerializer(typeof(AllSavedData)).ReadObject(file);
                // The file on disk is expected to be rewritten as a new AllSavedData, whose
                // checkPointID is -1, not just reset in memory.
                Assert.Equal(-1, rewritten.savedGameValues.checkPointID);
            }
        }

        [Fact]
        public void DemoModeNeverWritesASave()
        {
            ServicesWorld.Reset();
            // Demo mode is on before the manager starts.
            GlobalSettingsInfo.singleton.demoMode = true;
            ServicesWorld.StartSaveManager();

            SaveManager.GetSavedData().savedGameValues.coinsCount = 9;
            SaveManager.SaveNormalSave();
            SaveManager.SaveBackup();
            EngineHost.Step(2);

            // No .gd file is expected at all, not even the fresh save a first start writes in the
            // other tests.
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*.gd"));
        }

        [Fact]
        public void ABackupRestoresTheNormalSave()
        {
            ServicesWorld.Reset();
            ServicesWorld.StartSaveManager();
            SaveManager.GetSavedData().savedGameValues.coinsCount = 11;
            // A backup of 11 coins, then a normal save of 99; restoring must bring back 11 both in
            // memory and in the normal file.
            SaveManager.SaveBackup();
            EngineHost.Step(2);
            Assert.True(File.Exists(ServicesWorld.SavePath("Backup")));

            SaveManager.GetSavedData().savedGameValues.coinsCount = 99;
            SaveManager.SaveNormalSave();
            EngineHost.Step(2);
            SaveManager.LoadBackupSavesAndOverwriteNormalSaves();
            EngineHost.Step(3);

            Assert.Equal(11, SaveManager.GetSavedData().savedGameValues.coinsCount);
            using (FileStream file = File.OpenRead(ServicesWorld.SavePath()))
            {
                AllSavedData normal = (AllSavedData)new DataContractSerializer(typeof(AllSavedData)).ReadObject(file);
                Assert.Equal(11, normal.savedGameValues.coinsCount);
            }
        }

        [Fact]
        public void PlayMakerActionsSaveACheckpointThenTheGameThenResetIt()
        {
            ServicesWorld.Reset();
            EngineHost.RegisterScene("SaveLevel", () => { });
            // The scene is loaded first so the checkpoint action can record its name, which is
            // expected as values.scene.
            SceneManager.LoadScene("SaveLevel");
            EngineHost.Step();
            ServicesWorld.StartSaveManager();

            GameObject cpObject = new GameObject("CheckPoint");
            // Kept inactive; only its id is read.
            cpObject.SetActive(false);
            CheckPoint cp = cpObject.AddComponent<CheckPoint>();
            cp.id = 2;

            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            // The first state runs on the first step, as the values read right after show; SAVE
            // and RESET are global events, so they reach their states from Idle.
            fsm.Fsm.AddState("Checkpoint", new SaveCheckpoint { checkpointObject = new FsmOwnerDefault(cpObject) });
            fsm.Fsm.AddState("Save", new SaveGame());
            fsm.Fsm.AddState("Reset", new ResetSave());
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddTransition("Checkpoint", "FINISHED", "Idle");
            fsm.Fsm.AddGlobalTransition("SAVE", "Save");
            fsm.Fsm.AddGlobalTransition("RESET", "Reset");
            EngineHost.Step();

            GameSaveValues values = SaveManager.GetSavedData().savedGameValues;
            Assert.Equal("SaveLevel", values.scene);
            Assert.Equal(2, values.checkPointID);

            fsm.SendEvent("SAVE");
            EngineHost.Step(2);
            string written = File.ReadAllText(ServicesWorld.SavePath());
            // The checkpoint's scene name appears in the written text.
            Assert.Contains("SaveLevel", written);

            fsm.SendEvent("RESET");
            EngineHost.Step(2);
            // Reset clears the scene in memory, and the rewritten file no longer holds it.
            Assert.Null(SaveManager.GetSavedData().savedGameValues.scene);
            Assert.DoesNotContain("SaveLevel", File.ReadAllText(ServicesWorld.SavePath()));
        }

        [Fact]
        public void OnlyAFurtherCheckpointReplacesTheSceneProgressButTheLastOneIsCurrent()
        {
            ServicesWorld.Reset();
            ServicesWorld.StartSaveManager();

            // Level1 gets checkpoint 3, then 1, then Level2 gets 0: the per-scene entry keeps 3
            // and two scenes are listed, while the current scene and checkpoint follow the last
            // call, Level2 and 0.
            SaveManager.SaveCheckPoint(new Destination { scene = "Level1", checkpointID = 3 }, false);
            SaveManager.SaveCheckPoint(new Destination { scene = "Level1", checkpointID = 1 }, false);
            SaveManager.SaveCheckPoint(new Destination { scene = "Level2", checkpointID = 0 }, false);

            GameSaveValues values = SaveManager.GetSavedData().savedGameValues;
            Assert.Equal(3, SaveManager.MostAdvancedCheckPointInScene("Level1").checkpointID);
            Assert.Equal(2, values.checkPointPerScene.Count);
            Assert.Equal("Level2", values.scene);
            Assert.Equal(0, values.checkPointID);
        }
    }
}
