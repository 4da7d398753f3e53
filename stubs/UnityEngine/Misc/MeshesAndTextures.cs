// Stand-in for the engine's Mesh, Sprite, Texture, Texture2D, RenderTexture, Graphics and GL (UnityEngine): data kept, bounds computed, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        private Vector3[] verticesField = new Vector3[0];
        private Vector3[] normalsField = new Vector3[0];
        private Vector4[] tangentsField = new Vector4[0];
        private Color[] colorsField = new Color[0];
        private Vector2[][] uvChannels = new Vector2[8][];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };
        private Bounds boundsField;

        public Mesh()
        {
            name = string.Empty;
            for (int i = 0; i < uvChannels.Length; i++)
            {
                uvChannels[i] = new Vector2[0];
            }
        }

        internal Mesh Copy()
        {
            var copy = new Mesh();
            copy.verticesField = (Vector3[])verticesField.Clone();
            copy.normalsField = (Vector3[])normalsField.Clone();
            copy.tangentsField = (Vector4[])tangentsField.Clone();
            copy.colorsField = (Color[])colorsField.Clone();
            for (int i = 0; i < uvChannels.Length; i++)
            {
                copy.uvChannels[i] = (Vector2[])uvChannels[i].Clone();
            }
            copy.subMeshes = new List<int[]>();
            foreach (var s in subMeshes)
            {
                copy.subMeshes.Add((int[])s.Clone());
            }
            copy.boundsField = boundsField;
            return copy;
        }

        public int vertexCount
        {
            get { return verticesField.Length; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])verticesField.Clone(); }
            // The new array is not checked against the triangle indices, so an array shorter than
            // the indices need is kept as it is. Unity logs an error and refuses a vertex array
            // smaller than the triangles reference.
            set { verticesField = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalsField.Clone(); }
            // Arrays of any length are kept, here and in the tangents and colors setters. Unity
            // logs an error and rejects such an array when its count differs from the vertex
            // count.
            set { normalsField = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])tangentsField.Clone(); }
            set { tangentsField = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])colorsField.Clone(); }
            set { colorsField = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Vector2[] uv { get { return GetUVChannel(0); } set { SetUVChannel(0, value); } }

        private Vector2[] GetUVChannel(int channel)
        {
            return (Vector2[])uvChannels[channel].Clone();
        }

        private void SetUVChannel(int channel, Vector2[] value)
        {
            uvChannels[channel] = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        /// <summary>All sub-meshes' indices together, as the engine answers for `triangles`.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                // Indices are not checked against the vertex count, and bounds are left as they
                // were. Unity logs an error and refuses indices that point past the vertices, and
                // it recalculates the bounds when triangles are assigned.
                subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public Bounds bounds
        {
            get { return boundsField; }
            set { boundsField = value; }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored, since this stub keeps no vertex layout to preserve.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verticesField = new Vector3[0];
            normalsField = new Vector3[0];
            tangentsField = new Vector4[0];
            colorsField = new Color[0];
            for (int i = 0; i < uvChannels.Length; i++) uvChannels[i] = new Vector2[0];
            for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = new int[0];
            boundsField = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Empty here; in Unity this is a hint about how the mesh's GPU buffers are kept.
        /// </summary>
        public void MarkDynamic()
        {
        }

        public void RecalculateBounds()
        {
            if (verticesField.Length == 0)
            {
                boundsField = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 lo = verticesField[0];
            Vector3 hi = verticesField[0];
            foreach (var v in verticesField)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            boundsField = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Area-weighted face normals summed per vertex, then normalised.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[verticesField.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                if (a >= result.Length || b >= result.Length || c >= result.Length) continue;
                var n = Vector3.Cross(verticesField[b] - verticesField[a], verticesField[c] - verticesField[a]);
                result[a] += n;
                result[b] += n;
                result[c] += n;
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            normalsField = result;
        }

        public void GetVertices(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(verticesField);
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }

    public partial class Texture : Object
    {
        internal int widthField;
        internal int heightField;

        public virtual int width
        {
            get { return widthField; }
            set { widthField = value; }
        }

        public virtual int height
        {
            get { return heightField; }
            set { heightField = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed partial class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            name = string.Empty;
            widthField = Math.Max(0, width);
            heightField = Math.Max(0, height);
            format = textureFormat;
            pixels = new Color[widthField * heightField];
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture
        {
            get { return white != null ? white : (white = Filled(Color.white, "UnityWhite")); }
        }

        private static Texture2D Filled(Color c, string textureName)
        {
            var t = new Texture2D(4, 4);
            t.name = textureName;
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
            return t;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= widthField || y >= heightField) return;
            pixels[y * widthField + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        /// <summary>
        /// Empty, since the pixel array is the only copy; Unity's Apply uploads the CPU-side pixels
        /// to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public partial struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
        }

        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
    }

    public partial class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> pool = new List<RenderTexture>();

        static RenderTexture()
        {
            EngineHost.ResetHooks += () =>
            {
                pool.Clear();
                active = null;
            };
        }
        private bool created;
        private bool inPool;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(new RenderTextureDescriptor(width, height, format, depth))
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            name = string.Empty;
            descriptorField = desc;
            widthField = desc.width;
            heightField = desc.height;
        }

        private RenderTextureDescriptor descriptorField;

        public static RenderTexture active { get; set; }

        public RenderTextureDescriptor descriptor
        {
            get
            {
                var d = descriptorField;
                d.width = widthField;
                d.height = heightField;
                return d;
            }
        }

        public override int width
        {
            get { return widthField; }
            set { widthField = value; descriptorField.width = value; }
        }

        public override int height
        {
            get { return heightField; }
            set { heightField = value; descriptorField.height = value; }
        }

        public RenderTextureFormat format
        {
            get { return descriptorField.colorFormat; }
            set { descriptorField.colorFormat = value; }
        }

        /// <summary>
        /// Only sets a flag; Unity allocates the texture's GPU memory here.
        /// </summary>
        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depthBuffer));
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer));
        }

        /// <summary>Reuses a released temporary of the same size and format, else makes a new one.</summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                var rt = pool[i];
                if (rt != null && rt.widthField == desc.width && rt.heightField == desc.height
                    && rt.descriptorField.colorFormat == desc.colorFormat && rt.descriptorField.depthBufferBits == desc.depthBufferBits)
                {
                    pool.RemoveAt(i);
                    rt.inPool = false;
                    return rt;
                }
            }
            var created = new RenderTexture(desc);
            created.name = "TempBuffer";
            created.Create();
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.inPool) return;
            temp.inPool = true;
            // Released temporaries stay in the pool until the host's reset hook clears it. Unity
            // also frees pooled temporaries that go unused for a few frames.
            pool.Add(temp);
        }
    }

    /// <summary>The GPU is absent: blits and draws do nothing but set the active target as the engine does.</summary>
    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
        }

        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets)
        {
            RenderTexture.active = dest;
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

    }

    public static partial class GL
    {
        /// <summary>
        /// Clears nothing; Unity clears the depth and/or colour of the active render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public partial class Sprite : Object
    {
        private Texture2D textureField;
        private Rect rectField;
        private Vector2 pivotField;
        private float pixelsPerUnitField = 100f;
        private Vector4 borderField;

        public Sprite()
        {
            name = string.Empty;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0u, SpriteMeshType.Tight, new Vector4(0f, 0f, 0f, 0f));
        }

        /// <summary>
        /// extrude and meshType are ignored and border is only stored, so vertices, triangles and
        /// uv always describe the full-rect quad. For SpriteMeshType.Tight, Unity builds a mesh
        /// that follows the opaque pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            var s = new Sprite();
            s.textureField = texture;
            s.rectField = rect;
            s.pivotField = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnitField = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            s.borderField = border;
            return s;
        }

        public Texture2D texture
        {
            get { return textureField; }
        }

        public Rect rect
        {
            get { return rectField; }
        }

        public Rect textureRect
        {
            get { return rectField; }
        }

        /// <summary>The pivot in pixels from the rect's lower-left corner, as the engine answers.</summary>
        public Vector2 pivot
        {
            get { return pivotField; }
        }

        public float pixelsPerUnit
        {
            get { return pixelsPerUnitField; }
        }

        public Bounds bounds
        {
            get
            {
                float w = rectField.width / pixelsPerUnitField;
                float h = rectField.height / pixelsPerUnitField;
                float cx = (rectField.width * 0.5f - pivotField.x) / pixelsPerUnitField;
                float cy = (rectField.height * 0.5f - pivotField.y) / pixelsPerUnitField;
                return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0.2f));
            }
        }

        /// <summary>A full-rect quad: lower-left, upper-left, upper-right, lower-right (local units).</summary>
        public Vector2[] vertices
        {
            get
            {
                float x0 = -pivotField.x / pixelsPerUnitField;
                float y0 = -pivotField.y / pixelsPerUnitField;
                float x1 = (rectField.width - pivotField.x) / pixelsPerUnitField;
                float y1 = (rectField.height - pivotField.y) / pixelsPerUnitField;
                return new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
            }
        }

        public ushort[] triangles
        {
            get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; }
        }

        public Vector2[] uv
        {
            get
            {
                float tw = textureField != null && textureField.width > 0 ? textureField.width : Math.Max(1f, rectField.width);
                float th = textureField != null && textureField.height > 0 ? textureField.height : Math.Max(1f, rectField.height);
                float u0 = rectField.x / tw, v0 = rectField.y / th;
                float u1 = (rectField.x + rectField.width) / tw, v1 = (rectField.y + rectField.height) / th;
                return new[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) };
            }
        }
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }
}
