// Stand-in for the engine's SceneManagement: scenes are built by builders the host registers per scene name.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex;
        public bool isLoaded;
    }

    public partial struct Scene : IEquatable<Scene>
    {
        private readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        internal SceneData data { get { return m_Data; } }

        public int handle { get { return m_Data != null ? m_Data.handle : 0; } }
        public string name { get { return m_Data != null ? m_Data.name : null; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return m_Data != null && (m_Data.isLoaded || m_Data == SceneRegistry.DontDestroyScene); }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (m_Data == null) return;
            foreach (GameObject go in GameObject.s_All)
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == m_Data)
                {
                    rootGameObjects.Add(go);
                }
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Data == rhs.m_Data; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Data != rhs.m_Data; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public bool Equals(Scene other) { return this == other; }
        public override int GetHashCode() { return handle; }
    }

    internal sealed class PendingSceneOp
    {
        public AsyncOperation op;
        public string name;
        public LoadSceneMode mode;
        public bool unload;
        public SceneData unloadScene;
        public int framesWaited;
    }

    internal static class SceneRegistry
    {
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static readonly List<string> s_BuildOrder = new List<string>();
        internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
        internal static readonly List<PendingSceneOp> s_Pending = new List<PendingSceneOp>();
        internal static SceneData s_Active;
        internal static SceneData s_Building;
        internal static SceneData s_DontDestroy;
        private static int s_NextHandle = 1;

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (s_DontDestroy == null)
                {
                    s_DontDestroy = new SceneData { handle = s_NextHandle++, name = "DontDestroyOnLoad", path = "", buildIndex = -1, isLoaded = true };
                }
                return s_DontDestroy;
            }
        }

        // The scene a new root object joins: the scene being built, else the active scene (made if there is none).
        internal static SceneData SceneForNewObjects
        {
            get
            {
                if (s_Building != null) return s_Building;
                if (s_Active == null)
                {
                    s_Active = new SceneData { handle = s_NextHandle++, name = "", path = "", buildIndex = -1, isLoaded = true };
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static SceneData ActiveOrDefault
        {
            get
            {
                if (s_Active == null)
                {
                    return SceneForNewObjects;
                }
                return s_Active;
            }
        }

        internal static void Register(string name, Action build)
        {
            s_Builders[name] = build;
            if (!s_BuildOrder.Contains(name))
            {
                s_BuildOrder.Add(name);
            }
        }

        internal static string NameOfIndex(int index)
        {
            return index >= 0 && index < s_BuildOrder.Count ? s_BuildOrder[index] : null;
        }

        internal static int IndexOfName(string name)
        {
            return s_BuildOrder.IndexOf(name);
        }

        internal static string ShortName(string nameOrPath)
        {
            string n = nameOrPath ?? "";
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            return n;
        }

        // Loads a scene now: Single unloads the other scenes first; the builder's objects join the new scene.
        internal static SceneData LoadNow(string name, LoadSceneMode mode)
        {
            // A name with no registered builder still gives an empty loaded scene with build index
            // -1, whereas Unity logs an error and loads nothing for a scene that is not in the
            // build settings.
            name = ShortName(name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in s_Loaded.ToArray())
                {
                    UnloadNow(s);
                }
            }
            SceneData data = new SceneData();
            data.handle = s_NextHandle++;
            data.name = name;
            data.path = "Assets/Scenes/" + name + ".unity";
            data.buildIndex = IndexOfName(name);
            data.isLoaded = true;
            s_Loaded.Add(data);
            SceneData oldActive = s_Active;
            bool becomeActive = mode == LoadSceneMode.Single || s_Active == null;
            if (becomeActive)
            {
                s_Active = data;
                Time.MarkLevelLoad();
            }
            Action build;
            if (s_Builders.TryGetValue(name, out build) && build != null)
            {
                SceneData previousBuilding = s_Building;
                s_Building = data;
                try
                {
                    build();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    s_Building = previousBuilding;
                }
            }
            SceneManager.RaiseSceneLoaded(new Scene(data), mode);
            if (becomeActive)
            {
                SceneManager.RaiseActiveSceneChanged(new Scene(oldActive), new Scene(data));
            }
            return data;
        }

        internal static void UnloadNow(SceneData data)
        {
            if (data == null || !data.isLoaded)
            {
                return;
            }
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == data)
                {
                    PlayerLoop.DestroyGameObject(go, true);
                }
            }
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data)
            {
                s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            }
            SceneManager.RaiseSceneUnloaded(new Scene(data));
        }

        internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode)
        {
            PendingSceneOp p = new PendingSceneOp();
            p.op = new AsyncOperation();
            p.name = name;
            p.mode = mode;
            s_Pending.Add(p);
            return p.op;
        }

        internal static AsyncOperation QueueUnload(SceneData data)
        {
            PendingSceneOp p = new PendingSceneOp();
            p.op = new AsyncOperation();
            p.op.allowSceneActivation = true;
            p.unload = true;
            p.unloadScene = data;
            s_Pending.Add(p);
            return p.op;
        }

        // Start of each frame: pending loads progress; one waiting for allowSceneActivation holds the later ones back.
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                PendingSceneOp p = s_Pending[0];
                p.framesWaited++;
                if (p.framesWaited < 1)
                {
                    return;
                }
                if (p.unload)
                {
                    s_Pending.RemoveAt(0);
                    UnloadNow(p.unloadScene);
                    p.op.SetProgress(1f);
                    p.op.Complete();
                    continue;
                }
                p.op.SetProgress(0.9f);
                if (!p.op.allowSceneActivation)
                {
                    return;
                }
                s_Pending.RemoveAt(0);
                LoadNow(p.name, p.mode);
                p.op.SetProgress(1f);
                p.op.Complete();
            }
        }

        internal static void Reset()
        {
            s_Builders.Clear();
            s_BuildOrder.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Building = null;
            s_DontDestroy = null;
        }
    }

    public static partial class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
            if (h == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> d in h.GetInvocationList())
            {
                try { d(scene, mode); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseSceneUnloaded(Scene scene)
        {
            UnityAction<Scene> h = sceneUnloaded;
            if (h == null) return;
            foreach (UnityAction<Scene> d in h.GetInvocationList())
            {
                try { d(scene); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseActiveSceneChanged(Scene from, Scene to)
        {
            UnityAction<Scene, Scene> h = activeSceneChanged;
            if (h == null) return;
            foreach (UnityAction<Scene, Scene> d in h.GetInvocationList())
            {
                try { d(from, to); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ResetEvents()
        {
            sceneLoaded = EngineHost.KeepStatic(sceneLoaded);
            sceneUnloaded = EngineHost.KeepStatic(sceneUnloaded);
            activeSceneChanged = EngineHost.KeepStatic(activeSceneChanged);
        }

        public static int sceneCount { get { return SceneRegistry.s_Loaded.Count; } }

        public static Scene GetActiveScene() { return new Scene(SceneRegistry.ActiveOrDefault); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.isLoaded)
            {
                return false;
            }
            SceneData old = SceneRegistry.s_Active;
            SceneRegistry.s_Active = scene.data;
            if (old != scene.data)
            {
                RaiseActiveSceneChanged(new Scene(old), scene);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= SceneRegistry.s_Loaded.Count)
            {
                throw new ArgumentException("Invalid scene index " + index);
            }
            return new Scene(SceneRegistry.s_Loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            string n = SceneRegistry.ShortName(name);
            foreach (SceneData s in SceneRegistry.s_Loaded)
            {
                if (s.name == n || s.path == name) return new Scene(s);
            }
            return new Scene(null);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData s in SceneRegistry.s_Loaded)
            {
                if (s.buildIndex == buildIndex) return new Scene(s);
            }
            return new Scene(null);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        // As in the engine, the load completes at the start of the next frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = SceneRegistry.QueueLoad(sceneName, mode);
            op.allowSceneActivation = true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return SceneRegistry.QueueLoad(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return LoadSceneAsync(SceneRegistry.NameOfIndex(sceneBuildIndex) ?? ("Scene" + sceneBuildIndex), mode);
        }

        /// <summary>
        /// No check here stops the last loaded scene from being unloaded, while Unity refuses to
        /// unload it and logs an error instead.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene s = GetSceneByName(sceneName);
            if (!s.IsValid()) return null;
            return SceneRegistry.QueueUnload(s.data);
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            Scene s = GetSceneByBuildIndex(sceneBuildIndex);
            if (!s.IsValid()) return null;
            return SceneRegistry.QueueUnload(s.data);
        }
    }
}
