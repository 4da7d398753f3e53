// Stand-in for the engine's ScriptableObject, TextAsset and Resources: Resources.Load reads the files that ship with the
// game under EngineHost.ResourcesPath (path.json → a ScriptableObject filled from the JSON; .txt/.bytes/.xml → TextAsset),
// and finds a prefab that the host made (EngineHost.CreatePrefab) named by its path under Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public partial class ScriptableObject
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public static ScriptableObject CreateInstance(Type type)
        {
            return CreateInstanceFilled(type, "", null);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // Creates the object, lets `fill` set its serialized data, then calls Awake and OnEnable (the engine's order).
        internal static ScriptableObject CreateInstanceFilled(Type type, string name, Action<ScriptableObject> fill)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + (type == null ? "null" : type.Name) + " couldn't be created because it is not a ScriptableObject type.");
                return null;
            }
            ScriptableObject so;
            try
            {
                so = (ScriptableObject)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            so.name = name;
            if (fill != null)
            {
                fill(so);
            }
            s_Live.Add(so);
            Messages.CallLoop(so, Messages.FindParameterless(type, "Awake"));
            Messages.CallLoop(so, Messages.FindParameterless(type, "OnEnable"));
            return so;
        }

        internal void DestroyAsset()
        {
            if (m_Destroyed)
            {
                return;
            }
            Messages.CallLoop(this, Messages.FindParameterless(GetType(), "OnDisable"));
            Messages.CallLoop(this, Messages.FindParameterless(GetType(), "OnDestroy"));
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        internal static void ResetAll()
        {
            foreach (ScriptableObject so in s_Live.ToArray())
            {
                so.DestroyAsset();
            }
            s_Live.Clear();
            Resources.ClearCache();
        }

    }

    public partial class TextAsset
    {
        private byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int offset = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, offset, m_Bytes.Length - offset);
            }
        }

        public override string ToString() { return text; }
    }

    public partial class ResourceRequest
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        internal static void ClearCache()
        {
            s_Cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (systemTypeInstance == null)
            {
                systemTypeInstance = typeof(Object);
            }
            string key = path + "|" + systemTypeInstance.FullName;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && !Object.IsDead(cached))
            {
                return cached;
            }
            Object loaded = LoadFromDisk(path, systemTypeInstance);
            if (loaded != null)
            {
                s_Cache[key] = loaded;
            }
            return loaded;
        }

        private static string FullPath(string path)
        {
            return Path.Combine(EngineHost.ResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"), path.Replace('\\', '/'));
        }

        private static Object LoadFromDisk(string path, Type type)
        {
            string full = FullPath(path);
            string json = full + ".json";
            if (File.Exists(json) && (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type)))
            {
                Object so = LoadScriptableObject(json, Path.GetFileName(path), type);
                if (so != null)
                {
                    return so;
                }
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                foreach (string ext in new[] { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" })
                {
                    if (File.Exists(full + ext))
                    {
                        TextAsset ta = new TextAsset(File.ReadAllBytes(full + ext));
                        ta.name = Path.GetFileName(path);
                        return ta;
                    }
                }
            }
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                foreach (GameObject go in GameObject.s_All)
                {
                    if (go.m_IsPrefabAsset && !go.m_Destroyed && go.name == path)
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        // The JSON's "$type" names the ScriptableObject type; without it, the asked type, else a type named like the file.
        private static Object LoadScriptableObject(string file, string name, Type asked)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: can't read " + file + ": " + e.Message);
                return null;
            }
            using (doc)
            {
                JsonElement root = doc.RootElement;
                Type type = null;
                JsonElement typeName;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out typeName) && typeName.ValueKind == JsonValueKind.String)
                {
                    type = FindScriptableType(typeName.GetString());
                }
                if (type == null && asked != typeof(Object) && asked != typeof(ScriptableObject) && !asked.IsAbstract)
                {
                    type = asked;
                }
                if (type == null)
                {
                    type = FindScriptableType(name);
                }
                if (type == null || !asked.IsAssignableFrom(type))
                {
                    return null;
                }
                return ScriptableObject.CreateInstanceFilled(type, name, delegate (ScriptableObject so)
                {
                    SerializedData.Fill(so, root);
                });
            }
        }

        private static Type FindScriptableType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        /// <summary>
        /// Loads at once and completes the request before returning, unlike Unity, where the load
        /// goes on in the background and the request is done only on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load(path, type);
            request.Complete();
            return request;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindAll(type, true, false).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> all = Object.FindAll(typeof(T), true, false);
            T[] result = new T[all.Count];
            for (int i = 0; i < all.Count; i++) result[i] = (T)all[i];
            return result;
        }

        /// <summary>
        /// Only drops the cache entries that point to the asset, so the object stays alive and
        /// usable, whereas Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload == null)
            {
                return;
            }
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> kv in s_Cache)
            {
                if (ReferenceEquals(kv.Value, assetToUnload)) keys.Add(kv.Key);
            }
            foreach (string k in keys) s_Cache.Remove(k);
        }

        /// <summary>
        /// Frees nothing and hands back an operation that is already complete, unlike Unity, which
        /// unloads the assets nothing references and finishes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    // Fills an object's serialized fields (public or [SerializeField]) from JSON, by reflection.
    internal static class SerializedData
    {
        internal static void Fill(object target, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (FieldInfo f in ObjectCloner.SerializedFields(target.GetType()))
            {
                JsonElement value;
                if (!TryGetField(json, f, out value))
                {
                    continue;
                }
                object current = f.GetValue(target);
                object converted;
                if (TryConvert(value, f.FieldType, current, out converted))
                {
                    f.SetValue(target, converted);
                }
            }
            ISerializationCallbackReceiver r = target as ISerializationCallbackReceiver;
            if (r != null)
            {
                try
                {
                    r.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static bool TryGetField(JsonElement json, FieldInfo f, out JsonElement value)
        {
            if (json.TryGetProperty(f.Name, out value))
            {
                return true;
            }
            foreach (Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
            {
                if (json.TryGetProperty(old.oldName, out value))
                {
                    return true;
                }
            }
            if (f.Name.StartsWith("m_") && f.Name.Length > 2)
            {
                string shortName = f.Name.Substring(2);
                foreach (JsonProperty p in json.EnumerateObject())
                {
                    if (string.Equals(p.Name, shortName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = p.Value;
                        return true;
                    }
                }
            }
            return false;
        }

        internal static bool TryConvert(JsonElement value, Type type, object current, out object result)
        {
            result = null;
            try
            {
                if (value.ValueKind == JsonValueKind.Null)
                {
                    if (type.IsValueType)
                    {
                        return false;
                    }
                    return true;
                }
                if (type == typeof(string))
                {
                    result = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                    return true;
                }
                if (type == typeof(bool))
                {
                    result = value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetDouble() != 0);
                    return true;
                }
                if (type.IsEnum)
                {
                    if (value.ValueKind == JsonValueKind.String)
                    {
                        result = Enum.Parse(type, value.GetString(), true);
                    }
                    else
                    {
                        result = Enum.ToObject(type, value.GetInt64());
                    }
                    return true;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (value.ValueKind == JsonValueKind.String)
                    {
                        result = Convert.ChangeType(value.GetString(), type, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        result = Convert.ChangeType(value.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(type))
                {
                    // References to other assets: a path under Resources when given as a string.
                    if (value.ValueKind == JsonValueKind.String)
                    {
                        result = Resources.Load(value.GetString(), type);
                        return true;
                    }
                    return false;
                }
                if (type.IsArray)
                {
                    if (value.ValueKind != JsonValueKind.Array) return false;
                    Type et = type.GetElementType();
                    List<object> items = new List<object>();
                    foreach (JsonElement e in value.EnumerateArray())
                    {
                        object item;
                        TryConvert(e, et, null, out item);
                        items.Add(item);
                    }
                    Array array = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i] != null || !et.IsValueType) array.SetValue(items[i], i);
                    }
                    result = array;
                    return true;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (value.ValueKind != JsonValueKind.Array) return false;
                    Type et = type.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(type);
                    foreach (JsonElement e in value.EnumerateArray())
                    {
                        object item;
                        TryConvert(e, et, null, out item);
                        if (item == null && et.IsValueType) item = Activator.CreateInstance(et);
                        list.Add(item);
                    }
                    result = list;
                    return true;
                }
                if (value.ValueKind == JsonValueKind.Object)
                {
                    object target = current;
                    if (target == null || type.IsValueType)
                    {
                        target = current != null ? current : ObjectCloner.CreateInstance(type);
                    }
                    if (target == null) return false;
                    FillFieldsOnly(target, value);
                    result = target;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        // Like Fill, for nested values (structs and serializable classes); structs are filled boxed.
        private static void FillFieldsOnly(object target, JsonElement json)
        {
            FieldInfo[] fields = ObjectCloner.SerializedFields(target.GetType());
            if (fields.Length == 0)
            {
                fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            }
            foreach (FieldInfo f in fields)
            {
                JsonElement value;
                if (!TryGetField(json, f, out value))
                {
                    continue;
                }
                object converted;
                if (TryConvert(value, f.FieldType, f.GetValue(target), out converted))
                {
                    f.SetValue(target, converted);
                }
            }
        }
    }
}
