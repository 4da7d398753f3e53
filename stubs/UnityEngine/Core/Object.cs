// Stand-in for the engine's UnityEngine.Object: identity, name, Unity's null for destroyed objects, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_NextInstanceId = 0;

        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyQueued;
        [NonSerialized] private string m_Name = "";
        [NonSerialized] private HideFlags m_HideFlags;

        public Object()
        {
            m_InstanceID = ++s_NextInstanceId;
        }

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName() { return m_Name; }
        internal virtual void SetObjectName(string value) { m_Name = value ?? ""; }

        public HideFlags hideFlags
        {
            get { return m_HideFlags; }
            set { m_HideFlags = value; }
        }

        public int GetInstanceID() { return m_InstanceID; }

        // True for a reference that Unity reports as null: no object, or a destroyed one.
        internal static bool IsDead(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsDead(x);
            bool yNull = IsDead(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsDead(exists); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode() { return m_InstanceID; }

        public override string ToString()
        {
            if (m_Destroyed) return "null";
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, true, position, rotation);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj))
            {
                return;
            }
            PlayerLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsDead(obj))
            {
                return;
            }
            // The allowDestroyingAssets argument is ignored in this stub, and any live object is
            // destroyed at once, unlike Unity, which refuses to destroy assets unless it is true.
            PlayerLoop.DestroyNow(obj);
        }

        // Called when the object is really destroyed (engine types may release what they hold).
        internal virtual void OnObjectDestroyed()
        {
        }

        // ---- DontDestroyOnLoad ----

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsDead(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (c != null)
            {
                go = c.gameObject;
            }
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_Scene = SceneManagement.SceneRegistry.DontDestroyScene;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)FindObjectOfType(typeof(T), includeInactive);
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectOfType(type, false);
        }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            List<Object> found = FindAll(type, includeInactive, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<Object> found = FindAll(typeof(T), includeInactive, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            GameObject[] all = GameObject.s_All.ToArray();
            for (int i = 0; i < all.Length; i++)
            {
                GameObject go = all[i];
                if (go.m_Destroyed)
                {
                    continue;
                }
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    if (type == typeof(GameObject) || type == typeof(Object))
                    {
                        result.Add(go);
                        if (firstOnly) return result;
                    }
                }
                List<Component> comps = go.m_Components;
                for (int j = 0; j < comps.Count; j++)
                {
                    Component c = comps[j];
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                        if (firstOnly) return result;
                    }
                }
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in ScriptableObject.s_Live)
                {
                    if (!so.m_Destroyed && type.IsInstanceOfType(so))
                    {
                        result.Add(so);
                        if (firstOnly) return result;
                    }
                }
            }
            return result;
        }
    }
}
