// Stand-in for the engine's GameObject: components, activation (Awake/OnEnable/OnDisable cascade), tags, layers, lookup, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_ActiveInHierarchyCached;
        [NonSerialized] internal int m_Layer;
        [NonSerialized] internal string m_Tag = "Untagged";
        [NonSerialized] internal SceneData m_Scene;
        [NonSerialized] private bool m_IsStatic;
        [NonSerialized] internal bool m_IsPrefabAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            m_ActiveSelf = active;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneRegistry.SceneForNewObjects;
            s_All.Add(this);
            m_ActiveInHierarchyCached = active;
        }

        // A prefab asset: not in any scene, never active in the hierarchy (no messages); Instantiate makes live copies.
        internal static GameObject CreatePrefabAsset(string name)
        {
            GameObject go = new GameObject(name, true);
            go.m_IsPrefabAsset = true;
            go.m_Scene = null;
            go.m_ActiveInHierarchyCached = false;
            return go;
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted, and null or empty becomes "Untagged". Unity rejects a tag
            // that is not declared in the tag manager with a UnityException.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool isStatic
        {
            get { return m_IsStatic; }
            set { m_IsStatic = value; }
        }

        /// <summary>
        /// Plain string equality, so an undeclared tag just gives false here. Unity reports an
        /// error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public Scene scene
        {
            get
            {
                Transform root = m_Transform.root;
                SceneData data = root.m_GameObject.m_Scene;
                return new Scene(data);
            }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy { get { return ActiveUp(false); } }

        // Component queries on a prefab asset go by its own active flags; the asset still gets no messages.
        private bool ActiveUp(bool asAsset)
        {
            if (m_Destroyed) return false;
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (!go.m_ActiveSelf || (go.m_IsPrefabAsset && !asAsset)) return false;
                t = t.m_Parent;
            }
            return true;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            PlayerLoop.RefreshActivation(this);
        }

        // ---- components ----

        public Component AddComponent(Type componentType)
        {
            return PlayerLoop.AddComponent(this, componentType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private static bool Matches(Component c, Type type)
        {
            return !c.m_Destroyed && type.IsInstanceOfType(c);
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (Matches(m_Components[i], type)) return m_Components[i];
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (Matches(m_Components[i], type)) list.Add(m_Components[i]);
            }
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (Matches(m_Components[i], typeof(T))) results.Add((T)(object)m_Components[i]);
            }
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveUp(true)) return null;
            Component own = GetComponent(type);
            if (own != null) return own;
            for (int i = 0; i < m_Transform.m_Children.Count; i++)
            {
                GameObject child = m_Transform.m_Children[i].m_GameObject;
                if (!includeInactive && !child.m_ActiveSelf) continue;
                Component c = child.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> results)
        {
            if (!includeInactive && !m_ActiveSelf) return;
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (Matches(m_Components[i], type)) results.Add(m_Components[i]);
            }
            for (int i = 0; i < m_Transform.m_Children.Count; i++)
            {
                m_Transform.m_Children[i].m_GameObject.CollectInChildren(type, includeInactive, results);
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            if (includeInactive || ActiveUp(true))
            {
                CollectInChildrenFromSelf(type, includeInactive, list);
            }
            return list.ToArray();
        }

        private void CollectInChildrenFromSelf(Type type, bool includeInactive, List<Component> list)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (Matches(m_Components[i], type)) list.Add(m_Components[i]);
            }
            for (int i = 0; i < m_Transform.m_Children.Count; i++)
            {
                m_Transform.m_Children[i].m_GameObject.CollectInChildren(type, includeInactive, list);
            }
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            Component[] found = GetComponentsInChildren(typeof(T), includeInactive);
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)(object)found[i];
            return result;
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.ActiveUp(true))
                {
                    Component c = go.GetComponent(type);
                    if (c != null) return c;
                }
                t = t.m_Parent;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.ActiveUp(true))
                {
                    list.AddRange(go.GetComponents(type));
                }
                t = t.m_Parent;
            }
            return list.ToArray();
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            Component[] found = GetComponentsInParent(typeof(T), includeInactive);
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)(object)found[i];
            return result;
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                bool rooted = name.StartsWith("/");
                string path = rooted ? name.Substring(1) : name;
                int slash = path.IndexOf('/');
                string first = slash >= 0 ? path.Substring(0, slash) : path;
                string rest = slash >= 0 ? path.Substring(slash + 1) : null;
                foreach (GameObject go in s_All.ToArray())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy || go.name != first) continue;
                    if (rooted && go.m_Transform.m_Parent != null) continue;
                    if (rest == null) return go;
                    Transform t = go.m_Transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// A null, empty or undeclared tag just finds nothing and gives null here. Unity throws a
        /// UnityException for a tag that does not exist, or for an empty string or null.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        /// <summary>
        /// As above, a null, empty or undeclared tag gives an empty array here, where Unity throws
        /// a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.SendToGameObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

}
