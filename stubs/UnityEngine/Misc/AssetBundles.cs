// Stand-in for the engine's AssetBundle, AssetBundleCreateRequest and AssetBundleRequest (UnityEngine): bundles are registered by a host or read as plain files; a missing bundle is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Where a bundle's content comes from, in order: what a host registered for its path
    /// (HostRegister); else, when the file exists (as given, or under Application.streamingAssetsPath),
    /// its plainest form: a text file naming one asset per line (".unity" lines are scene paths),
    /// whose assets are absent; else a blank placeholder with no assets. LoadAsset answers null for
    /// an absent asset. A registered or existing bundle can't be loaded twice before Unload, as in the engine.
    /// </summary>
    public partial class AssetBundle : Object
    {
        private sealed class Content
        {
            public readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();
            public readonly List<string> scenePaths = new List<string>();
        }

        private static readonly Dictionary<string, Content> registered = new Dictionary<string, Content>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private static bool hooked;

        private Content content = new Content();
        private string loadedPath;
        private bool unloaded;

        public AssetBundle()
        {
            name = string.Empty;
        }

        private static void HookReset()
        {
            if (hooked) return;
            hooked = true;
            EngineHost.ResetHooks += () =>
            {
                loaded.Clear();
            };
        }

        /// <summary>Host API: says what the bundle at this path holds: assets by name (e.g. "assets/fx/boom.prefab") and scene paths.</summary>
        public static void HostRegister(string path, IDictionary<string, Object> assets, params string[] scenePaths)
        {
            var c = new Content();
            if (assets != null)
            {
                foreach (var kv in assets) c.assets.Add(new KeyValuePair<string, Object>(kv.Key.ToLowerInvariant(), kv.Value));
            }
            if (scenePaths != null) c.scenePaths.AddRange(scenePaths);
            registered[FullPath(path)] = c;
        }

        /// <summary>Host API: registers assets named "assets/" + their lower-case object name.</summary>
        public static void HostRegister(string path, params Object[] assets)
        {
            var d = new Dictionary<string, Object>();
            foreach (var a in assets)
            {
                if (a != null) d["assets/" + a.name.ToLowerInvariant()] = a;
            }
            HostRegister(path, d);
        }

        private static string FullPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            try
            {
                return Path.GetFullPath(path.Replace('\\', '/'));
            }
            catch (Exception)
            {
                return path;
            }
        }

        private static string Locate(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(path)) return path;
            if (!Path.IsPathRooted(path))
            {
                string under = Path.Combine(Application.streamingAssetsPath ?? string.Empty, path);
                if (File.Exists(under)) return under;
            }
            return null;
        }

        private static Content ReadPlain(byte[] bytes)
        {
            var c = new Content();
            if (bytes == null || bytes.Length == 0) return c;
            int probe = Math.Min(bytes.Length, 4096);
            for (int i = 0; i < probe; i++)
            {
                // A binary file with a zero byte in its first 4096 bytes yields empty content
                // here, where Unity would read the bundle's assets and scenes from it.
                if (bytes[i] == 0) return c;
            }
            foreach (var raw in Encoding.UTF8.GetString(bytes).Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) c.scenePaths.Add(line);
                else c.assets.Add(new KeyValuePair<string, Object>(line.ToLowerInvariant(), null));
            }
            return c;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return LoadFromFile(path, 0u, 0ul);
        }

        /// <summary>
        /// The crc and offset arguments are ignored here; Unity checks a nonzero crc against the
        /// bundle and starts reading the file at offset bytes.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            HookReset();
            string full = FullPath(path);
            Content c;
            bool known = registered.TryGetValue(full, out c);
            string located = known ? null : Locate(path);
            if (known || located != null)
            {
                foreach (var b in loaded)
                {
                    if (b != null && !b.unloaded && string.Equals(b.loadedPath, full, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                        return null;
                    }
                }
                if (!known)
                {
                    c = ReadPlain(File.ReadAllBytes(located));
                }
            }
            // A path that is neither registered nor found still yields an empty bundle, which
            // joins the loaded list, whereas Unity's LoadFromFile returns null for a file it can't
            // open.
            var bundle = new AssetBundle();
            bundle.name = Path.GetFileName((path ?? string.Empty).Replace('\\', '/'));
            bundle.loadedPath = full;
            if (c != null) bundle.content = c;
            loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return LoadFromFileAsync(path, 0u, 0ul);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var request = new AssetBundleCreateRequest();
            // Complete runs before the request is returned, so no load goes on in the background
            // as it does in Unity.
            request.m_AssetBundle = LoadFromFile(path, crc, offset);
            request.Complete();
            return request;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            loaded.RemoveAll(b => b == null || b.unloaded);
            return loaded.ToArray();
        }

        /// <summary>Unloads the bundle (it may then be loaded again); the host's objects stay alive.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored; with true, Unity also destroys the objects loaded from this
            // bundle.
            unloaded = true;
            loaded.Remove(this);
        }

        public string[] GetAllAssetNames()
        {
            return content.assets.Select(kv => kv.Key).ToArray();
        }

        public string[] GetAllScenePaths()
        {
            return content.scenePaths.ToArray();
        }

        /// <summary>An asset matches by its full name or its file name with or without extension, case-insensitively.</summary>
        private bool Find(string assetName, Type type, out Object result)
        {
            result = null;
            if (unloaded || string.IsNullOrEmpty(assetName)) return false;
            string wanted = assetName.Replace('\\', '/').ToLowerInvariant();
            foreach (var kv in content.assets)
            {
                string key = kv.Key;
                string file = key.Substring(key.LastIndexOf('/') + 1);
                int dot = file.LastIndexOf('.');
                string bare = dot > 0 ? file.Substring(0, dot) : file;
                if (key != wanted && file != wanted && bare != wanted) continue;
                if (kv.Value == null) return true;
                if (type == null || type.IsInstanceOfType(kv.Value))
                {
                    result = kv.Value;
                    return true;
                }
                var go = kv.Value as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(type))
                {
                    var comp = go.GetComponent(type);
                    if (comp != null)
                    {
                        result = comp;
                        return true;
                    }
                }
            }
            return false;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (name.Length == 0) throw new ArgumentException("The input asset name cannot be empty.");
            Object result;
            Find(name, type, out result);
            return result;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest();
            var asset = LoadAsset(name, type);
            request.m_Asset = asset;
            request.m_AllAssets = asset != null ? new[] { asset } : new Object[0];
            // As with bundle loading, the request is already complete when returned rather than
            // finishing later as in Unity.
            request.Complete();
            return request;
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets(typeof(Object));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        }

        public Object[] LoadAllAssets(Type type)
        {
            var result = new List<Object>();
            if (unloaded) return result.ToArray();
            foreach (var kv in content.assets)
            {
                if (kv.Value == null) continue;
                if (type.IsInstanceOfType(kv.Value))
                {
                    result.Add(kv.Value);
                }
                else
                {
                    var go = kv.Value as GameObject;
                    if (go != null && typeof(Component).IsAssignableFrom(type))
                    {
                        var comp = go.GetComponent(type);
                        if (comp != null) result.Add(comp);
                    }
                }
            }
            return result.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return LoadAllAssetsAsync(typeof(Object));
        }

        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var request = new AssetBundleRequest();
            var all = LoadAllAssets(type);
            request.m_AllAssets = all;
            request.m_Asset = all.Length > 0 ? all[0] : null;
            request.Complete();
            return request;
        }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_AssetBundle;

        public AssetBundle assetBundle
        {
            get { return m_AssetBundle; }
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        internal Object[] m_AllAssets = new Object[0];

        public Object asset
        {
            get { return m_Asset; }
        }

        public Object[] allAssets
        {
            get { return m_AllAssets; }
        }
    }
}
