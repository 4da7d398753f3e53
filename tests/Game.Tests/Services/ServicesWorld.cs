using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

namespace Services
{
    // What the service tests share: a fresh world with the game's global assets loaded, and the
    // persistent managers of the "sceneloader" scene that saving needs (audio mixer, HUD, save manager).
    static class ServicesWorld
    {
        public static void Reset()
        {
            TestWorld.Reset();
            // The game's statics outlive the engine reset: the save data of an earlier test is dropped.
            typeof(SaveManager).GetField("allSavedData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            GlobalParam.LoadAll();
        }

        public static AudioMixer AddAudioManager()
        {
            GlobalAudioManager audio = new GameObject("GlobalAudioManager").AddComponent<GlobalAudioManager>();
            audio.audioMixer = new AudioMixer();
            return audio.audioMixer;
        }

        // The save manager as the "sceneloader" scene holds it, run until its first load is done.
        public static SaveManager StartSaveManager()
        {
            AddAudioManager();
            new GameObject("PlayerUI").AddComponent<PlayerUI>();
            SaveManager save = new GameObject("SaveManager").AddComponent<SaveManager>();
            EngineHost.Step(3);
            return save;
        }

        public static string SavePath(string prefix = "Normal")
        {
            return Application.persistentDataPath + Path.DirectorySeparatorChar + prefix + "_save_game_0.gd";
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        public static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }
    }
}
