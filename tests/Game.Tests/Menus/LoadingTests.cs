/*
 * Exercises scene loading through CustomSceneManager.CompleteLoadScene and ScenesLoader. A level
 * replaces the menu scene. AllScenesLoaded is raised before EndOfLoading, and the level becomes
 * the active scene. The loading screen shows during the load and hides afterwards. Time is frozen
 * while objects are pooled and set back to 1 at the end. The level's prefabs are pooled as many
 * times as its data asks. The last two tests cover going back to the main menu and reloading a
 * skin that an intermediate map left out.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Menus
{
    // Job 4: scene loading, pooling and the loading screen.
    public class LoadingTests
    {
        [Fact]
        public void CompleteLoadSceneLoadsTheLevelOverEmptyAndEndsTheLoading()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, () => new GameObject("MenuContent"));
            EngineHost.RegisterScene("Level1", () => new GameObject("LevelContent"));
            // The crate prefab is registered with Level1 so loading that level pools it.
            GameObject crate = EngineHost.CreatePrefab("loadingtestcrate");
            LoadingWorld.AddLevel("Level1", crate);
            LoadingWorld.BootTo(LoadingWorld.Menu);
            Assert.NotNull(GameObject.Find("MenuContent"));
            Assert.True(LoadingWorld.Loader.loaded);

            var events = new List<string>();
            System.Action<object> allLoaded = p => events.Add("AllScenesLoaded");
            System.Action<object> endOfLoading = p => events.Add("EndOfLoading");
            EventManager.AddListener(CustomMessage.AllScenesLoaded, allLoaded);
            EventManager.AddListener(CustomMessage.EndOfLoading, endOfLoading);
            // The finally block removes both listeners even when an assert inside fails, so later
            // tests do not receive them.
            try
            {
                CustomSceneManager.CompleteLoadScene("Level1");
                // One frame in, the loading screen is already showing.
                EngineHost.Step();
                Assert.False(LoadingWorld.UI.loadingScreen.isHiden);
                EngineHost.StepSeconds(6f);
            }
            finally
            {
                EventManager.RemoveListener(CustomMessage.AllScenesLoaded, allLoaded);
                EventManager.RemoveListener(CustomMessage.EndOfLoading, endOfLoading);
            }
            Assert.Null(GameObject.Find("MenuContent"));
            Assert.NotNull(GameObject.Find("LevelContent"));
            Assert.Equal(new[] { "AllScenesLoaded", "EndOfLoading" }, events);
            Assert.Equal(CustomSceneManager.MapType.GameMap, CustomSceneManager.currentMapType);
            // The level, not "Empty", is the active scene that checkpoints and descriptors read.
            Assert.Equal("Level1", SceneManager.GetActiveScene().name);
            Assert.True(LoadingWorld.UI.loadingScreen.isHiden);
            // Time runs at normal speed again once loading ends.
            Assert.Equal(1f, Time.timeScale);
            // The level's gameplay objects were pooled behind the loading screen, as many as its data asks.
            Assert.True(PrefabPool.IsGameObjectPooled(crate));
            // The pooled copies are gathered under the "gpes" object, and three of them are
            // expected there.
            Assert.Equal(3, GameObject.Find("gpes").transform.childCount);
        }

        [Fact]
        public void TimeIsFrozenWhilePoolingAndRestoredWhenAllScenesAreLoaded()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("Level2", null);
            // Listening before the managers exist puts this listener ahead of the TimeManager's.
            var scales = new List<float>();
            System.Action<object> allLoaded = p => scales.Add(Time.timeScale);
            EventManager.AddListener(CustomMessage.AllScenesLoaded, allLoaded);
            try
            {
                LoadingWorld.BootTo(LoadingWorld.Menu);
                CustomSceneManager.CompleteLoadScene("Level2");
                EngineHost.StepSeconds(6f);
            }
            finally
            {
                EventManager.RemoveListener(CustomMessage.AllScenesLoaded, allLoaded);
            }
            // AllScenesLoaded fires twice, once for the menu boot and once for Level2, and this
            // listener saw time still frozen both times; the scale is back to 1 afterwards.
            Assert.Equal(new[] { 0f, 0f }, scales);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ReturnToMainMenuLoadsTheMenuScene()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, () => new GameObject("MenuContent"));
            EngineHost.RegisterScene("Level3", () => new GameObject("LevelContent"));
            LoadingWorld.BootTo(LoadingWorld.Menu);
            CustomSceneManager.CompleteLoadScene("Level3");
            EngineHost.StepSeconds(6f);
            Assert.Equal(CustomSceneManager.MapType.GameMap, CustomSceneManager.currentMapType);
            Assert.NotNull(GameObject.Find("LevelContent"));

            ScenesLoader.ReturnToMainMenu();
            EngineHost.StepSeconds(6f);
            // Back at the menu, the map type, scene content, loader flag and hidden loading screen
            // all match a fresh boot.
            Assert.Equal(CustomSceneManager.MapType.MainMenu, CustomSceneManager.currentMapType);
            Assert.NotNull(GameObject.Find("MenuContent"));
            Assert.Null(GameObject.Find("LevelContent"));
            Assert.True(LoadingWorld.Loader.loaded);
            Assert.True(LoadingWorld.UI.loadingScreen.isHiden);
        }

        // A skin that the next map leaves out is unloaded with it, so a later map that needs it
        // again reads its file anew.
        [Fact]
        public void ASkinLeftOutByOneMapIsLoadedAgainByALaterMap()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            string skin = "skins/wolfskin";
            // The skin is written as a file in the platform's bundle directory, where the loader
            // reads it from.
            string file = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + skin;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "assets/wolfskin.mat\n");
            string[] levels = { "Wolves1", "Town", "Wolves2" };
            foreach (string level in levels)
            {
                EngineHost.RegisterScene(level, null);
                LoadingWorld.AddLevel(level);
                // Town lists no skins, while Wolves1 and Wolves2 each ask for the wolf skin once.
                GlobalParam.PreLoadingDataPerMap.allMapping.Find(m => m.Name == level).skinsPerMap.objects = level == "Town"
                    ? new PooledObjectInfo[0]
                    : new[] { new PooledObjectInfo(skin, AssetBundleCustomManager.AssetBundleType.Skin, 1) };
            }
            LoadingWorld.BootTo(LoadingWorld.Menu);
            foreach (string level in levels)
            {
                CustomSceneManager.CompleteLoadScene(level);
                EngineHost.StepSeconds(6f);
            }
            Assert.Equal("Wolves2", SceneManager.GetActiveScene().name);
            // After Wolves2 the skin is loaded again with a bundle attached, even though Town in
            // between did not use it.
            Assert.Contains(LoadingWorld.Loader.CurrentLoadedSkins, s => s.Name == skin && s.bundle != null);
        }
    }
}
