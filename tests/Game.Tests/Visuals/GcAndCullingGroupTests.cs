using System.Runtime;
using Menus;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 35: loading a game map frees the culling groups of the map left behind and, once every
    // scene is loaded, keeps the garbage collector to short pauses until the next load; a menu
    // map runs with normal collection.
    public class GcAndCullingGroupTests
    {
        [Fact]
        public void GameMapLoadFreesCullingGroupsAndSwitchesGcLatency()
        {
            TestWorld.Reset();
            GCLatencyMode previous = GCSettings.LatencyMode;
            GameObject managers = null;
            try
            {
                LoadingWorld.Reset();
                EngineHost.RegisterScene(LoadingWorld.Menu, null);
                EngineHost.RegisterScene("GcLevel", null);
                LoadingWorld.BootTo(LoadingWorld.Menu);
                // The persistent manager as the loader's scene holds it.
                managers = new GameObject("CullingGroupManager");
                Object.DontDestroyOnLoad(managers);
                managers.AddComponent<CullingGroupManager>();
                var group = new CullingGroup();
                // A scene object's group, calling back into it.
                group.onStateChanged = e => { };
                CullingGroupManager.RegisterCullingGroup(group);
                CullingGroupManager.RegisterCullingGroup(null);

                CustomSceneManager.CompleteLoadScene("GcLevel");
                EngineHost.StepSeconds(6f);
                Assert.Equal(CustomSceneManager.MapType.GameMap, CustomSceneManager.currentMapType);
                Assert.Null(group.onStateChanged);
                Assert.Equal(GCLatencyMode.LowLatency, GCSettings.LatencyMode);

                ScenesLoader.ReturnToMainMenu();
                EngineHost.StepSeconds(6f);
                Assert.Equal(CustomSceneManager.MapType.MainMenu, CustomSceneManager.currentMapType);
                Assert.Equal(GCLatencyMode.Interactive, GCSettings.LatencyMode);
            }
            finally
            {
                GCSettings.LatencyMode = previous;
                // Stops its scene-load listener (a static) from outliving the test.
                if (managers != null)
                {
                    managers.SetActive(false);
                }
            }
        }
    }
}
