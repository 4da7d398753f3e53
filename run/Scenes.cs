// The scenes are not in the repository: the start creates in code the objects that the boot
// code expects in them, with the fields their Awake/Start read set as the scene would.
using System;
using System.Collections.Generic;
using System.Reflection;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public const string First = "Splash";

    public static void Register()
    {
        EngineHost.RegisterScene(First, BuildSplash);
        EngineHost.RegisterScene("sceneloader", BuildSceneLoader);
        EngineHost.RegisterScene("Empty", null);
    }

    // The first scene: SplashScreen loads "sceneloader".
    static void BuildSplash()
    {
        new GameObject("SplashScreen").AddComponent<SplashScreen>();
    }

    // The persistent managers, under one root that carries DontDestroyOnLoad. The root is built
    // inactive so that every field is set before the Awake calls, as a scene's data would be.
    static void BuildSceneLoader()
    {
        GameObject root = new GameObject("SceneLoader");
        root.SetActive(false);
        root.AddComponent<DontDestroyOnLoad>();
        Child<EventManager>(root, "EventManager");
        Child<MasterAudio>(root, "MasterAudio");

        ScenesLoader loader = Child<ScenesLoader>(root, "ScenesLoader");
        loader.scenesNameToLoad = new List<string> { loader.mainMenuSceneName };
        loader.alwaysLoadedCharacterFXType = new string[0];
        loader.alwaysLoadedSkinBundles = new List<ScenesLoader.AssetBundleName>();
        loader.netManagersToInstantiate = new GameObject[0];
        loader.studioLogoGameObject = StudioLogo();
        // The menu scene goes by the name the loader holds.
        EngineHost.RegisterScene(loader.mainMenuSceneName, BuildMenu);

        Child<CustomSceneManager>(root, "CustomSceneManager");
        Child<PlayerNetSpawner>(root, "PlayerNetSpawner");

        PlayerUI ui = Child<PlayerUI>(root, "PlayerUI");
        ui.loadingScreen = Child<LoadingScreen>(ui.gameObject, "LoadingScreen");
        ui.menuManager = Child<MenuManager>(ui.gameObject, "MenuManager");
        ui.pauseMenu = Node(ui.gameObject, "PauseMenu").gameObject;
        ui.pauseMenu.SetActive(false);
        ui.optionMenu = Node(ui.gameObject, "OptionMenu").gameObject;
        ui.optionMenu.SetActive(false);

        // The camera's helpers wake before PlayerCamera, whose Awake uses them.
        FightZoom zoom = Child<FightZoom>(root, "FightZoom");
        zoom.fightCameraEffectHandler = zoom.gameObject;
        Child<ShakeCam>(root, "ShakeCam");
        CameraSwitching switching = Child<CameraSwitching>(root, "CameraSwitching");
        PlayerCamera camera = Child<PlayerCamera>(root, "PlayerCamera");
        switching.playerCameraScriptComponent = camera;
        camera.toolAndCineOffsetHandler = Node(camera.gameObject, "ToolAndCineOffset");
        camera.zoomDezoomHandler = Node(camera.toolAndCineOffsetHandler.gameObject, "ZoomDezoom");
        camera.multiPlayerEffectsHandler = Node(camera.zoomDezoomHandler.gameObject, "MultiPlayerEffects");
        camera.cameraZoomHandler = Node(camera.multiPlayerEffectsHandler.gameObject, "CameraZoom");
        camera.cameraComp = Child<Camera>(camera.cameraZoomHandler.gameObject, "MainCamera");
        camera.cameraComp.gameObject.tag = "MainCamera";
        camera.cameraCompPlayground = Child<Camera>(camera.gameObject, "PlaygroundCamera");
        // The main camera is found by its depth of field, which the quality settings leave off.
        camera.cameraComp.gameObject.AddComponent<Magic.Visual.DepthOfField>().enabled = false;
        // The scene's mixer, with the volumes that the code sets exposed (at 0 dB, full volume).
        GlobalAudioManager audio = Child<GlobalAudioManager>(root, "GlobalAudioManager");
        audio.audioMixer = new UnityEngine.Audio.AudioMixer();
        audio.audioMixer.SetFloat("Music", 0f);
        audio.audioMixer.SetFloat("SFX", 0f);
        UnityEngine.EventSystems.EventSystem events = Child<UnityEngine.EventSystems.EventSystem>(root, "EventSystem");
        events.gameObject.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        GlobalGameplayManager gameplay = Child<GlobalGameplayManager>(root, "GlobalGameplayManager");
        Child<AdventureBehavior>(gameplay.gameObject, "AdventureBehavior");
        Child<SpecialRules>(gameplay.gameObject, "SpecialRules");
        Child<SaveManager>(root, "SaveManager");
        Child<TimeManager>(root, "TimeManager");
        Child<EnemiesManager>(root, "EnemiesManager");
        Child<TargetObjectsManager>(root, "TargetObjectsManager");

        root.SetActive(true);
    }

    // The studio logo: a root of its own (it destroys its root when the video is over), kept
    // across loads, inactive until SequenceLoad turns it on.
    static GameObject StudioLogo()
    {
        GameObject root = new GameObject("StudioLogo");
        root.SetActive(false);
        root.AddComponent<DontDestroyOnLoad>();
        root.AddComponent<AudioSource>();
        PlayStudioVideo logo = root.AddComponent<PlayStudioVideo>();
        logo.blackScreen = Child<RawImage>(logo.gameObject, "BlackScreen");
        logo.idleTime = 1f;
        return root;
    }

    // The menu scene: the title waits for a first press (MainMenu), which would open the game
    // mode menu's buttons.
    static void BuildMenu()
    {
        GameObject root = new GameObject("Menu");
        root.SetActive(false);
        GameModeMenu gameModeMenu = Child<GameModeMenu>(root, "GameModeMenu");
        gameModeMenu.gameModeMenuObject = Child<CanvasGroup>(gameModeMenu.gameObject, "Buttons").gameObject;
        gameModeMenu.cameraTarget = Child<CameraTargetEditor>(root, "CameraTarget");
        gameModeMenu.userInfoUI = Node(root, "UserInfo").gameObject;
        EnableActivable openMenu = Child<EnableActivable>(root, "OpenMenu");
        openMenu.references = new UnityEngine.Object[] { gameModeMenu.gameModeMenuObject };
        Child<MainMenu>(root, "MainMenu").toActivateOnFirstInput = new Activable[] { openMenu };
        root.SetActive(true);
    }

    // A component on a new child object, with its serialized fields as a scene holds them: an
    // array, list, string or serializable class that the scene's data leaves unset is empty, not null.
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        T component = go.AddComponent<T>();
        FillSerialized(component, 0);
        return component;
    }

    static Transform Node(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.transform;
    }

    static void FillSerialized(object target, int depth)
    {
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly;
                if (!serialized || f.GetValue(target) != null)
                {
                    continue;
                }
                Type ft = f.FieldType;
                if (ft == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (ft.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(ft));
                }
                else if (depth < 7 && ft.IsClass && !ft.IsAbstract && (ft.Attributes & TypeAttributes.Serializable) != 0 && !typeof(UnityEngine.Object).IsAssignableFrom(ft)
                    && !typeof(Delegate).IsAssignableFrom(ft) && ft != typeof(string) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    object value = Activator.CreateInstance(ft);
                    FillSerialized(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }
}
