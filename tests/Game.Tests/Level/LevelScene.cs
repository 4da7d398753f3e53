using UnityEngine;

namespace Level
{
    // Builds in code the few level objects that these tests' scenes would hold: the gameplay managers
    // (GlobalGameplayManager with its SpecialRules, the EventManager) and the level's PlayerNetSpawner
    // with its loading done.
    static class LevelScene
    {
        public static GlobalGameplayManager Managers()
        {
            GameObject root = new GameObject("GameplayManager");
            root.SetActive(false);
            root.AddComponent<Magic.Helpers.EventManager>();
            GlobalGameplayManager manager = root.AddComponent<GlobalGameplayManager>();
            GameObject rules = new GameObject("SpecialRules");
            rules.transform.parent = root.transform;
            manager.specialRules = rules.AddComponent<SpecialRules>();
            root.SetActive(true);
            return manager;
        }

        // The level's spawner, left inactive (its Start spawns players), with its loading finished.
        public static PlayerNetSpawner Spawner(bool loadingFinished = true)
        {
            GameObject go = new GameObject("PlayerNetSpawner");
            go.SetActive(false);
            PlayerNetSpawner spawner = go.AddComponent<PlayerNetSpawner>();
            PlayerNetSpawner.MyInstance = spawner;
            spawner.loadingFinished = loadingFinished;
            return spawner;
        }

        // The level's camera rig as the scene holds it: PlayerCamera with its handlers, main and
        // playground cameras, CameraSwitching, ShakeCam and FightZoom, and the art setting manager.
        public static PlayerCamera CameraRig()
        {
            GameObject root = new GameObject("CameraRoot");
            root.SetActive(false);
            // The camera's helpers wake before PlayerCamera, whose Awake uses them.
            FightZoom zoom = Child<FightZoom>(root, "FightZoom");
            zoom.fightCameraEffectHandler = zoom.gameObject;
            Child<ShakeCam>(root, "ShakeCam");
            CameraSwitching switching = Child<CameraSwitching>(root, "CameraSwitching");
            switching.gameObject.tag = "RootCamera";
            Child<Magic.Visual.ArtSettingScene>(root, "ArtSettingManager").gameObject.AddComponent<Magic.Visual.ArtSettingManager>();
            PlayerCamera camera = Child<PlayerCamera>(root, "PlayerCamera");
            switching.playerCameraScriptComponent = camera;
            camera.transform.localPosition = new Vector3(0f, 0f, -20f);     // looks at the playfield from 20 units
            camera.speedDependingOnDistX = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
            camera.speedDependingOnDistY = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
            camera.toolAndCineOffsetHandler = Child<Transform>(camera.gameObject, "ToolAndCineOffset");
            camera.zoomDezoomHandler = Child<Transform>(camera.toolAndCineOffsetHandler.gameObject, "ZoomDezoom");
            camera.multiPlayerEffectsHandler = Child<Transform>(camera.zoomDezoomHandler.gameObject, "MultiPlayerEffects");
            camera.cameraZoomHandler = Child<Transform>(camera.multiPlayerEffectsHandler.gameObject, "CameraZoom");
            camera.cameraComp = Child<Camera>(camera.cameraZoomHandler.gameObject, "MainCamera");
            camera.cameraComp.gameObject.tag = "MainCamera";
            camera.cameraCompPlayground = Child<Camera>(camera.gameObject, "PlaygroundCamera");
            camera.cameraComp.gameObject.AddComponent<Magic.Visual.DepthOfField>().playgroundCamera = camera.cameraCompPlayground;
            root.SetActive(true);
            return camera;
        }

        // A level with ground, its managers, the camera rig and one player spawned at feet.
        public static PlayerControllerCustom LevelWithPlayer(Vector2 feet)
        {
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            CameraRig();
            return Players.PlayerBuilder.Player(hero, feet);
        }

        // A door and the switch that opens it, as a level holds them under one root that wakes once all
        // is set: the door, its opener (EnableActivable), and a child named `holder` whose condition
        // `addCondition` puts there, beside the switch.
        public static GameObject DoorOpenedBy(string holder, System.Func<GameObject, SwitchCondition> addCondition)
        {
            GameObject level = new GameObject("Level");
            level.SetActive(false);
            GameObject door = new GameObject("Door");
            door.transform.parent = level.transform;
            GameObject openerGo = new GameObject("Opener");
            openerGo.transform.parent = level.transform;
            EnableActivable opener = openerGo.AddComponent<EnableActivable>();
            opener.references = new Object[] { door };
            GameObject go = new GameObject(holder);
            go.transform.parent = level.transform;
            SwitchCondition condition = addCondition(go);
            Switch sw = go.AddComponent<Switch>();
            sw.conditions = new[] { new Switch.Condition { trigger = condition } };
            sw.activations = new[] { new Switch.Activation { activate = true, activable = opener } };
            level.SetActive(true);
            return door;
        }

        // A component on a new child object, its serialized fields filled as a scene's data leaves them.
        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            Players.PlayerBuilder.FillSerialized(component, 0);
            return component;
        }
    }
}
