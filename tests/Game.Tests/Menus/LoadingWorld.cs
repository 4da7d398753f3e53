/*
 * Builds in code the persistent loader world that the menu tests boot into, and puts the game's
 * static state back between tests. Reset must run first, then Build, which creates every manager
 * under an inactive root, wires their references and activates the root once all fields are set.
 * BootTo is Build followed by six seconds of stepped engine time. AddLevel and AddAdditionalMenu
 * register levels and HUD menus in the global lists and back them with host-registered bundles;
 * AddAdditionalMenu reads UI, so it needs Build to have run. Child and FillSerialized give each
 * new component the empty, non-null defaults a loaded scene would give it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Menus
{
    // What the "sceneloader" scene holds for a map change, built in code: the persistent managers
    // under one root that carries DontDestroyOnLoad, with the game's global assets loaded. The
    // studio logo counts as played. Levels are scenes registered with a builder.
    static class LoadingWorld
    {
        /// <summary>
        /// The main menu scene's name: Build hands it to the loader as mainMenuSceneName, and tests
        /// register their menu scene builder under it.
        /// </summary>
        public const string Menu = "MainMenuTest";

        /// <summary>
        /// Set by each Build call and replaced by the next one.
        /// </summary>
        public static ScenesLoader Loader;
        // The heroes the spawner offers (player prefabs), set before Build.
        public static GameObject[] Heroes = new GameObject[0];
        /// <summary>
        /// Set by Build; AddAdditionalMenu appends to this object's additionalMenus, so it must not
        /// run before Build.
        /// </summary>
        public static PlayerUI UI;

        /// <summary>
        /// Clears static state left by an earlier test, then runs the game's Init calls again; it
        /// must come before Build and before a test fills GlobalParam's lists.
        /// </summary>
        public static void Reset()
        {
            MenuWorld.Reset();
            // These private static fields are reset through reflection: the saved data goes to
            // null and the init flags to false, and each flag is cleared before its manager's Init
            // call.
            typeof(SaveManager).GetField("allSavedData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(PlatformManager).GetField("initDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            GlobalParam.LoadAll();
            PlatformManager.Init();
            AnalyticsWrapper.Init();
            typeof(AchievementManager).GetField("initDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            AchievementManager.Init();
            // Heroes goes back to empty, so a test that sets no heroes gets a spawner with zero
            // default players.
            PlayerNetSpawner.hardwareController = null;
            Heroes = new GameObject[0];
            // A new Fx parent on each reset, kept across scene loads by DontDestroyOnLoad.
            ScenesLoader.fxParent = new GameObject("Fx");
            Object.DontDestroyOnLoad(ScenesLoader.fxParent);
            // An "Empty" scene is registered with a null builder, so it is known to the host but
            // builds nothing.
            EngineHost.RegisterScene("Empty", null);
        }

        // The managers, built inactive so that every field is set before Awake, as a scene's data would be.
        public static ScenesLoader Build(string firstScene)
        {
            GameObject root = new GameObject("SceneLoader");
            root.SetActive(false);
            root.AddComponent<DontDestroyOnLoad>();
            Child<EventManager>(root, "EventManager");
            Child<MasterAudio>(root, "MasterAudio");
            MenuWorld.AddEventSystem().transform.SetParent(root.transform);

            Loader = Child<ScenesLoader>(root, "ScenesLoader");
            Loader.mainMenuSceneName = Menu;
            // The loader gets a single scene to load: the one passed in.
            Loader.scenesNameToLoad = new List<string> { firstScene };
            Loader.alwaysLoadedCharacterFXType = new string[0];
            Loader.alwaysLoadedSkinBundles = new List<ScenesLoader.AssetBundleName>();
            Loader.netManagersToInstantiate = new GameObject[0];
            Loader.IsStudioLogoDone = true;

            Child<CustomSceneManager>(root, "CustomSceneManager");
            PlayerNetSpawner spawner = Child<PlayerNetSpawner>(root, "PlayerNetSpawner");
            // One entry per hero prefab. For example, Heroes { A, B } gives defaultPlayers[1] the
            // name "B", index 1 and the single Normal prefab B.
            spawner.defaultPlayers = new PlayerAndPrefabs[Heroes.Length];
            for (int i = 0; i < Heroes.Length; i++)
            {
                PlayerAndPrefabs hero = new PlayerAndPrefabs();
                // Depth 1, because this object sits one level below the spawner component.
                FillSerialized(hero, 1);
                hero.Name = Heroes[i].name;
                hero.index = i;
                hero.adventureAvailable = true;
                hero.prefabs = new[] { new PlayerAndPrefabs.PlayerPrefab { subType = PlayerSubType.Normal, prefab = Heroes[i] } };
                spawner.defaultPlayers[i] = hero;
            }

            UI = Child<PlayerUI>(root, "PlayerUI");
            // The menu manager lives on the same object as PlayerUI.
            UI.menuManager = UI.gameObject.AddComponent<MenuManager>();
            UI.pauseMenu = MenuWorld.AddMenu(UI.transform, "PauseMenu", "Resume");
            UI.loadingScreen = Child<LoadingScreen>(UI.gameObject, "LoadingScreen");
            UI.loadingScreen.fadeOutTime = 0.5f;

            PlayerCamera camera = Child<PlayerCamera>(root, "PlayerCamera");
            camera.cameraComp = Child<Camera>(camera.gameObject, "MainCamera");
            // The MainCamera tag lets Unity's Camera.main find this camera.
            camera.cameraComp.gameObject.tag = "MainCamera";
            camera.multiPlayerEffectsHandler = ChildTransform(camera.gameObject, "MultiPlayerEffects");
            camera.toolAndCineOffsetHandler = ChildTransform(camera.gameObject, "ToolAndCineOffset");
            camera.zoomDezoomHandler = ChildTransform(camera.gameObject, "ZoomDezoom");
            camera.cameraZoomHandler = ChildTransform(camera.gameObject, "CameraZoom");
            camera.blackDirectArtSetting = ChildTransform(camera.gameObject, "BlackFade").gameObject;
            // The black fade object starts inactive.
            camera.blackDirectArtSetting.SetActive(false);
            OnlineWindowUI online = Child<OnlineWindowUI>(root, "OnlineWindowUI");
            online.onlineWindow = ChildTransform(online.gameObject, "Window").gameObject;
            // The online window starts hidden; its Ok button is wired to OkButtonPressed in code,
            // as a scene's event data would wire it.
            online.onlineWindow.SetActive(false);
            online.okButton = ChildTransform(online.onlineWindow, "Ok").gameObject;
            online.okButton.AddComponent<UnityEngine.UI.Button>();
            online.okButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(online.OkButtonPressed);
            online.background = Child<UnityEngine.UI.Image>(online.onlineWindow, "Background");
            online.text = Child<UnityEngine.UI.Text>(online.onlineWindow, "Text");
            online.localizeText = online.text.gameObject.AddComponent<I2.Loc.Localize>();
            online.localizeTextParam = online.text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
            online.yesButton = ChildTransform(online.onlineWindow, "Yes").gameObject;
            online.noButton = ChildTransform(online.onlineWindow, "No").gameObject;
            camera.cameraCompPlayground = Child<Camera>(camera.gameObject, "PlaygroundCamera");
            // Depth of field sits on the main camera and is given the playground camera plus four
            // background and foreground cameras, all children of the PlayerCamera object.
            Magic.Visual.DepthOfField dof = camera.cameraComp.gameObject.AddComponent<Magic.Visual.DepthOfField>();
            dof.playgroundCamera = camera.cameraCompPlayground;
            dof.backgroundCamera = Child<Camera>(camera.gameObject, "BackgroundCamera");
            dof.nearBackgroundCamera = Child<Camera>(camera.gameObject, "NearBackgroundCamera");
            dof.foregroundCamera = Child<Camera>(camera.gameObject, "ForegroundCamera");
            dof.nearForegroundCamera = Child<Camera>(camera.gameObject, "NearForegroundCamera");
            dof.backgroundCamera.gameObject.AddComponent<Magic.Visual.BrownianMotionReference>().brownianMotion = Child<Magic.Visual.BrownianMotion>(camera.gameObject, "CameraMotion");
            camera.cameraComp.gameObject.AddComponent<Magic.Visual.AnimateShadow>();
            // The art settings' manager, kept from drawing (its per-frame work needs the scene's art settings).
            Magic.Visual.ArtSettingScene artScene = Child<Magic.Visual.ArtSettingScene>(root, "ArtSettingManager");
            artScene.gameObject.AddComponent<Magic.Visual.ArtSettingManager>().enabled = false;
            Child<CameraSwitching>(camera.gameObject, "CameraSwitching");
            Child<ShakeCam>(camera.gameObject, "ShakeCam");
            FightZoom zoom = Child<FightZoom>(camera.gameObject, "FightZoom");
            // The fight zoom's effect handler is the FightZoom's own object.
            zoom.fightCameraEffectHandler = zoom.gameObject;
            Child<GlobalAudioManager>(root, "GlobalAudioManager");
            GlobalGameplayManager gameplay = Child<GlobalGameplayManager>(root, "GlobalGameplayManager");
            Child<AdventureBehavior>(gameplay.gameObject, "AdventureBehavior");
            Child<PvPBehavior>(gameplay.gameObject, "PvPBehavior");
            Child<SpecialRules>(gameplay.gameObject, "SpecialRules");
            Child<SaveManager>(root, "SaveManager");
            Child<TimeManager>(root, "TimeManager");
            Child<EnemiesManager>(root, "EnemiesManager");
            Child<TargetObjectsManager>(root, "TargetObjectsManager");
            // Activating the root runs Awake and OnEnable on every component under it, so all
            // wiring above is already in place when they run.
            root.SetActive(true);
            return Loader;
        }

        // A level the global lists know: its descriptor, and its per-map data with the gameplay
        // objects to pool, each from a bundle file of its own whose one asset is the prefab.
        public static LevelDescriptor AddLevel(string scene, params GameObject[] gpePrefabs)
        {
            // The descriptor is a runtime ScriptableObject, listed in GlobalParam under the
            // scene's name with an empty sound bank list.
            LevelDescriptor descriptor = ScriptableObject.CreateInstance<LevelDescriptor>();
            descriptor.levelName = scene;
            descriptor.neededSoundBanks = new List<SoundBank>();
            GlobalParam.LevelDescriptorList.levels.Add(new DescriptorLinker(scene, descriptor));
            PerMapData data = new PerMapData(scene);
            var pooled = new List<PooledObjectInfo>();
            foreach (GameObject prefab in gpePrefabs)
            {
                // For example, a prefab named "Spikes" gets the path "<Gpe bundle dir>/Spikes",
                // and the file written there holds the single line "assets/Spikes.prefab".
                string path = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Gpe) + "/" + prefab.name;
                // The bundle directory is created first, because File.WriteAllText does not create
                // missing directories.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, "assets/" + prefab.name + ".prefab\n");
                // The host ties the bundle path to the prefab object itself.
                AssetBundle.HostRegister(path, prefab);
                // Each gameplay prefab is pooled from the Gpe bundle type with a count of 3.
                pooled.Add(new PooledObjectInfo(prefab.name, AssetBundleCustomManager.AssetBundleType.Gpe, 3));
            }
            data.gpePerMap.objects = pooled.ToArray();
            // No FX are pooled for the map.
            data.fxPerMap.objects = new PooledObjectInfo[0];
            GlobalParam.PreLoadingDataPerMap.allMapping.Add(data);
            return descriptor;
        }

        // An additional menu of the HUD: a prefab in a bundle of its own, listed in PlayerUI's data.
        public static T AddAdditionalMenu<T>(AdditionalMenuData.AdditionalMenuType type) where T : AdditionalMenuUI
        {
            // The names come from the lower-cased enum name: Credits gives the prefab
            // "menu_credits" and the bundle "menus_credits".
            GameObject prefab = EngineHost.CreatePrefab("menu_" + type.ToString().ToLowerInvariant());
            T menu = prefab.AddComponent<T>();
            FillSerialized(menu, 0);
            string bundleName = "menus_" + type.ToString().ToLowerInvariant();
            AssetBundle.HostRegister(AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Specific) + "/" + bundleName, prefab);
            // The new entry is appended to the existing list, with null treated as empty. Calling
            // this twice with the same type adds two entries.
            var list = new List<AdditionalMenuData>(UI.additionalMenus ?? new AdditionalMenuData[0]);
            list.Add(new AdditionalMenuData { menuType = type, assetbundletype = AssetBundleCustomManager.AssetBundleType.Specific, bundleName = bundleName, objectName = prefab.name });
            UI.additionalMenus = list.ToArray();
            return menu;
        }

        // Boots to the first scene and runs until it is loaded and the loading screen gone.
        public static void BootTo(string firstScene)
        {
            Build(firstScene);
            // Six seconds of stepped time is the span the boot is given to load the scene and
            // clear the loading screen.
            EngineHost.StepSeconds(6f);
        }

        /// <summary>
        /// A bare child with no components; SetParent with false keeps its local position, rotation
        /// and scale.
        /// </summary>
        public static Transform ChildTransform(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.transform;
        }

        // A component on a new child object, with its serialized fields as a scene holds them: an
        // array, list or serializable class that the scene's data leaves unset is empty, not null.
        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            T component = go.AddComponent<T>();
            FillSerialized(component, 0);
            return component;
        }

        /// <summary>
        /// Only null fields are touched, so anything already assigned is kept.
        /// </summary>
        public static void FillSerialized(object target, int depth)
        {
            // Walks the target's type and its base types, stopping at the first type from Unity's
            // engine assembly (the one holding Component), so fields of Unity's own base classes
            // are left alone; for plain classes it ends after System.Object.
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field counts as serialized if it is public or marked [SerializeField], is
                    // not marked [NonSerialized] and is not readonly.
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly;
                    if (!serialized || f.GetValue(target) != null)
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                    {
                        f.SetValue(target, string.Empty);
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    }
                    else if (depth < 7 && ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft)
                        && !typeof(Delegate).IsAssignableFrom(ft) && ft != typeof(string) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        // The new value is filled before it is assigned, so the field never holds
                        // a half-filled object.
                        object value = Activator.CreateInstance(ft);
                        FillSerialized(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }
    }
}
