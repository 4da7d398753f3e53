// Stand-in for the engine's Shader and Material (UnityEngine): values kept in dictionaries, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Property values keyed by Shader.PropertyToID, shared by Material and the globals.</summary>
    internal sealed class ShaderValues
    {
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
        public readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

        public bool Has(int id)
        {
            return floats.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id)
                || offsets.ContainsKey(id) || scales.ContainsKey(id) || matrices.ContainsKey(id)
                || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id);
        }

        public void Clear()
        {
            floats.Clear(); colors.Clear(); vectors.Clear(); textures.Clear(); offsets.Clear(); scales.Clear();
            matrices.Clear(); floatArrays.Clear(); vectorArrays.Clear();
        }

        public void CopyFrom(ShaderValues other)
        {
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in other.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in other.scales) scales[kv.Key] = kv.Value;
            foreach (var kv in other.matrices) matrices[kv.Key] = kv.Value;
            foreach (var kv in other.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
            foreach (var kv in other.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
        }

        // Reads: a float may be read back as a colour/vector and the reverse, as the engine stores them alike.
        public float GetFloat(int id)
        {
            float f;
            if (floats.TryGetValue(id, out f)) return f;
            Color c;
            if (colors.TryGetValue(id, out c)) return c.r;
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) return v.x;
            return 0f;
        }

        public Color GetColor(int id)
        {
            Color c;
            if (colors.TryGetValue(id, out c)) return c;
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) return new Color(v.x, v.y, v.z, v.w);
            float f;
            if (floats.TryGetValue(id, out f)) return new Color(f, f, f, f);
            return new Color(0f, 0f, 0f, 0f);
        }

        public Vector4 GetVector(int id)
        {
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) return v;
            Color c;
            if (colors.TryGetValue(id, out c)) return new Vector4(c.r, c.g, c.b, c.a);
            float f;
            if (floats.TryGetValue(id, out f)) return new Vector4(f, f, f, f);
            return new Vector4(0f, 0f, 0f, 0f);
        }

        public Texture GetTexture(int id)
        {
            Texture t;
            return textures.TryGetValue(id, out t) ? t : null;
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly ShaderValues globals = new ShaderValues();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        /// <summary>Property ids that materials using this shader answer HasProperty for (a host may declare them).</summary>
        private readonly HashSet<int> declared = new HashSet<int>();

        public Shader()
        {
        }

        static Shader()
        {
            EngineHost.ResetHooks += () =>
            {
                globals.Clear();
                globalKeywords.Clear();
                found.Clear();
            };
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    id = idNames.Count + 1;
                    ids[name] = id;
                    idNames.Add(name);
                }
                return id;
            }
        }

        /// <summary>Returns the shader of that name, made once and then shared (no shader sources exist here).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            // Any non-empty name yields a shader here, made on first request and reused until the
            // host's reset clears the cache; the engine's Shader.Find instead returns null for a
            // shader it cannot find.
            if (!found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }

        internal bool Declares(int id)
        {
            return declared.Contains(id);
        }

        public static void SetGlobalFloat(int nameID, float value) { globals.floats[nameID] = value; }
        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals.vectors[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { SetGlobalVector(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { globals.textures[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { SetGlobalTexture(PropertyToID(name), value); }

        public static float GetGlobalFloat(int nameID) { return globals.GetFloat(nameID); }
        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return globals.GetVector(nameID); }
        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }

    }

    public partial class Material : Object
    {
        internal readonly ShaderValues values = new ShaderValues();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private Shader shaderField;
        private int customRenderQueue = -1;

        public Material(Shader shader)
        {
            shaderField = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            if (source != null)
            {
                shaderField = source.shaderField;
                name = source.name;
                CopyPropertiesFromMaterial(source);
                customRenderQueue = source.customRenderQueue;
            }
        }

        public Shader shader
        {
            get { return shaderField; }
            set { shaderField = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            values.CopyFrom(mat.values);
            foreach (var k in mat.keywords) keywords.Add(k);
        }

        public bool HasProperty(int nameID)
        {
            // A property set on the material counts here even when its shader does not declare it;
            // the engine answers HasProperty from the material's shader alone, so a value set
            // under a name that shader lacks gives false there.
            return values.Has(nameID) || (shaderField != null && shaderField.Declares(nameID));
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public void SetFloat(int nameID, float value) { values.floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { return values.GetFloat(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public void SetInt(int nameID, int value) { values.floats[nameID] = value; }

        public void SetColor(int nameID, Color value) { values.colors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        // An unset main colour reads as the shaders' usual default, white.
        public Color GetColor(int nameID) { return !values.Has(nameID) && nameID == Shader.PropertyToID("_Color") ? Color.white : values.GetColor(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public void SetVector(int nameID, Vector4 value) { values.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public Vector4 GetVector(int nameID) { return values.GetVector(nameID); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        public void SetTexture(int nameID, Texture value) { values.textures[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(int nameID) { return values.GetTexture(nameID); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        public void SetTextureOffset(int nameID, Vector2 value) { values.offsets[nameID] = value; }
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }

        public void SetTextureScale(int nameID, Vector2 value) { values.scales[nameID] = value; }
        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
    }
}
