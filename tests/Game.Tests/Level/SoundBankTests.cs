/*
 * Runs the scenes loader's sound bank coroutine across two empty registered scenes, Forest and
 * Village, with scene bundles turned on. A one-line bundle file is written under the sound bundle
 * path and registered with the host AssetBundle together with a prefab. The loaded bank is then
 * looked up in the static CurrentlyLoadedSoundBanks. The coroutine runs on a DontDestroyOnLoad
 * runner so the scene change does not end it, and the loader's deferred actions are run by hand.
 * The finally block restores the bundle flag, removes the static entries and deletes the file,
 * since both dictionaries outlive the test.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Level
{
    // Job 32: a map's sound banks are loaded from their bundles when the map loads, freed with the
    // level, and loaded again by a later map that needs them.
    public class SoundBankTests
    {
        [Fact]
        public void MapSoundBanksAreLoadedFreedWithTheLevelAndLoadedAgainForTheNextMap()
        {
            TestWorld.Reset();
            // The global parameters must exist before their singleton's bundle flag is read.
            if (GlobalParam.GlobalGameParam == null)
            {
                GlobalParam.LoadAll();
            }
            bool bundlesBefore = GlobalGameParam.singleton.useSceneBundles;
            string dir = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Sounds);
            string file = dir + "/forest_sfx";
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "assets/forestbank.prefab\n");
            try
            {
                GlobalGameParam.singleton.useSceneBundles = true;
                GameObject bankPrefab = EngineHost.CreatePrefab("ForestBank");
                AssetBundle.HostRegister(file, new Dictionary<string, Object> { { "assets/forestbank.prefab", bankPrefab } });
                EngineHost.RegisterScene("Forest", () => { });
                EngineHost.RegisterScene("Village", () => { });

                GameObject loaderGo = new GameObject("ScenesLoader");
                loaderGo.SetActive(false);
                ScenesLoader loader = loaderGo.AddComponent<ScenesLoader>();
                // The loader object stays inactive, so Awake is called directly to set it up.
                loader.Awake();
                loader.CurrentSoundBanksToLoad = new List<string> { "Forest_SFX" };
                MonoBehaviour runner = new GameObject("LoadingRunner").AddComponent<ToggleActivable>();
                Object.DontDestroyOnLoad(runner.gameObject);

                // First map.
                SceneManager.LoadScene("Forest");
                runner.StartCoroutine(loader.EffectiveLoadSoundBanks());
                EngineHost.Step(10);
                Assert.True(ScenesLoader.CurrentlyLoadedSoundBanks.ContainsKey("Forest_SFX"));
                GameObject bank = ScenesLoader.CurrentlyLoadedSoundBanks["Forest_SFX"];
                Assert.NotNull(bank);
                // The bank must sit under the SoundBanks_CurrentMap holder. Running the deferred
                // actions next moves that holder into the level, so it is freed with it.
                Assert.Equal("SoundBanks_CurrentMap", bank.transform.parent.name);
                foreach (System.Action postLoading in loader.toDoAtNextAllScenesLoaded)
                {
                    postLoading();                               // the holder joins the level
                }
                loader.toDoAtNextAllScenesLoaded.Clear();

                // The next map needs the same bank.
                SceneManager.LoadScene("Village");
                EngineHost.Step(2);
                // Unity's overloaded == reports a destroyed object as null. The old bank must be
                // gone after the scene change, and the second run must load a live one again.
                Assert.True(bank == null);                        // freed with the forest
                runner.StartCoroutine(loader.EffectiveLoadSoundBanks());
                EngineHost.Step(10);
                Assert.True(ScenesLoader.CurrentlyLoadedSoundBanks.ContainsKey("Forest_SFX"));
                GameObject again = ScenesLoader.CurrentlyLoadedSoundBanks["Forest_SFX"];
                Assert.True(again != null);
            }
            finally
            {
                GlobalGameParam.singleton.useSceneBundles = bundlesBefore;
                ScenesLoader.CurrentlyLoadedSoundBanks.Remove("Forest_SFX");
                ScenesLoader.CurrentlyLoadedSoundBundles.Remove("Forest_SFX");
                File.Delete(file);
            }
        }
    }
}
