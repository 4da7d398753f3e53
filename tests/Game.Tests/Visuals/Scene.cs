using UnityEngine;

namespace Visuals
{
    // What the tests of this folder build in code in place of a level's scene.
    static class Scene
    {
        // An orthographic camera ten units in front of `at`, showing a 10 x 17.8 view around it.
        public static Camera Camera(Vector3 at)
        {
            var go = new GameObject("camera");
            go.tag = "MainCamera";
            go.transform.position = at + new Vector3(0f, 0f, -10f);
            var cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            return cam;
        }

        // An effect's CharacterFX as saved with its prefab (a saved dictionary is never null).
        public static CharacterFX AddCharacterFx(GameObject prefab)
        {
            var characterFx = prefab.AddComponent<CharacterFX>();
            characterFx.scales = new SerializableStringFloatDictionary();
            characterFx.boneNames = new SerializableStringDictionary();
            return characterFx;
        }

        // A character at `at` as the effect code reads it (a light controller with its graphics and
        // an FXEmitter of the default character type), and the character-FX table, in which that
        // type's event `fxEvent` plays the effect `fxName`.
        public static CustomLightController CharacterWithFx(Vector3 at, string fxEvent, string fxName)
        {
            var table = ScriptableObject.CreateInstance<CharacterFXManager>();
            GlobalParam.CharacterFXManager = table;
            table.OnValidate();
            table.characterTypes[CharacterFXManager.defaultCharacterType].eventPrefabNames[fxEvent] = fxName;

            var hero = new GameObject("hero");
            hero.SetActive(false);
            hero.transform.position = at;
            var graphics = new GameObject("graphics");
            graphics.transform.SetParent(hero.transform, false);
            var controller = hero.AddComponent<CustomLightController>();
            controller.graphics = graphics;
            hero.AddComponent<FXEmitter>().characterType = CharacterFXManager.defaultCharacterType;
            hero.SetActive(true);
            return controller;
        }
    }
}
