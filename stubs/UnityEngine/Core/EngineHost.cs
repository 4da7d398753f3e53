// Stand-in for what the engine's player does around the game's scripts: start, frames, scenes, reset for tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The host's part of the engine stand-in: what Unity's player does around the game's scripts.
    public static partial class EngineHost
    {
        public static float FrameTime = 1f / 60f;              // unscaled length of each frame
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent");

        private static Action s_FixedStep;
        private static Action s_FrameUpdate;

        // Raised after each FixedUpdate pass (the physics step).
        public static event Action FixedStep
        {
            add { s_FixedStep += value; }
            remove { s_FixedStep -= value; }
        }

        // Raised each frame before Update (engine components such as Animator advance).
        public static event Action FrameUpdate
        {
            add { s_FrameUpdate += value; }
            remove { s_FrameUpdate -= value; }
        }

        internal static void RaiseFixedStep()
        {
            Raise(s_FixedStep);
        }

        internal static void RaiseFrameUpdate()
        {
            Raise(s_FrameUpdate);
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action a in handlers.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // What the host creates when the scene `name` loads.
        public static void RegisterScene(string name, Action build)
        {
            SceneRegistry.Register(name, build);
        }

        public static void RunRuntimeInitializeMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            List<MethodInfo> methods = new List<MethodInfo>();
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type t in types)
            {
                if (t == null || t.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute attr = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                    if (attr != null && attr.loadType == loadType && m.GetParameters().Length == 0)
                    {
                        methods.Add(m);
                    }
                }
            }
            foreach (MethodInfo m in methods)
            {
                Messages.Invoke(null, m, null);
            }
        }

        // BeforeSceneLoad methods, load firstScene, AfterSceneLoad methods.
        public static void Start(Assembly gameAssembly, string firstScene)
        {
            if (gameAssembly != null)
            {
                RunRuntimeInitializeMethods(gameAssembly, RuntimeInitializeLoadType.SubsystemRegistration);
                RunRuntimeInitializeMethods(gameAssembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
                RunRuntimeInitializeMethods(gameAssembly, RuntimeInitializeLoadType.BeforeSplashScreen);
                RunRuntimeInitializeMethods(gameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            }
            if (firstScene != null)
            {
                SceneRegistry.LoadNow(firstScene, LoadSceneMode.Single);
            }
            if (gameAssembly != null)
            {
                RunRuntimeInitializeMethods(gameAssembly, RuntimeInitializeLoadType.AfterSceneLoad);
            }
        }

        // Runs whole frames.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                PlayerLoop.RunFrame();
            }
        }

        // Runs frames until that much unscaled time went by.
        public static void StepSeconds(float seconds)
        {
            double target = Time.s_UnscaledTime + seconds - 1e-6;
            while (Time.s_UnscaledTime < target)
            {
                PlayerLoop.RunFrame();
            }
        }

        // Application.Quit was called.
        public static bool QuitRequested { get { return Application.s_QuitRequested; } }

        // For tests: destroys every object at once, unloads every scene, forgets registered scenes, resets Time,
        // QuitRequested false, clears the event subscribers that objects left.
        public static void Reset()
        {
            PlayerLoop.Reset();
            ScriptableObject.ResetAll();
            SceneRegistry.Reset();
            Time.Reset();
            Random.Reset();
            SceneManager.ResetEvents();
            Application.ResetEvents();
            Debug.ResetLogger();
            s_FixedStep = KeepStatic(s_FixedStep);
            s_FrameUpdate = KeepStatic(s_FrameUpdate);
            Action handlers = ResetHooks;
            if (handlers != null)
            {
                handlers();
            }
        }

        // Keeps the handlers that belong to no instance (static methods, lambdas that capture nothing).
        internal static T KeepStatic<T>(T handlers) where T : class
        {
            Delegate d = handlers as Delegate;
            if (d == null)
            {
                return null;
            }
            Delegate kept = null;
            foreach (Delegate h in d.GetInvocationList())
            {
                if (h.Target == null || h.Target.GetType().Name == "<>c")
                {
                    kept = Delegate.Combine(kept, h);
                }
            }
            return kept as T;
        }

        // For the other stand-ins: called by Reset so that they can clear their own static state.
        internal static event Action ResetHooks;
    }
}
