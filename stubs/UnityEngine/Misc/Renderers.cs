// Stand-in for the engine's renderers (UnityEngine Renderer, MeshRenderer, SpriteRenderer, LineRenderer, TrailRenderer, MeshFilter, TextMesh, Cloth, SortingLayer; UnityEngine.Rendering.ShadowCastingMode): plain data holders, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
        ForceNoMotion = 2
    }

    public enum LineAlignment
    {
        View = 0,
        Local = 1,
        TransformZ = 1
    }

    /// <summary>The sorting layers: "Default" is id 0 and value 0; other names get the next id and value on first use.</summary>
    public partial struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            lock (names)
            {
                int index = names.IndexOf(name);
                if (index < 0)
                {
                    // An unknown name is added as a new layer here. In Unity, sorting layers come
                    // only from the project's settings and are never created by a lookup at
                    // runtime.
                    names.Add(name);
                    index = names.Count - 1;
                }
                return index;
            }
        }

        public static string IDToName(int id)
        {
            lock (names)
            {
                return id >= 0 && id < names.Count ? names[id] : "<unknown layer>";
            }
        }
    }

    public partial class Renderer : Component
    {
        private bool enabledField = true;
        private Material[] sharedMaterialsField = new Material[0];
        [NonSerialized] private bool[] instanced = new bool[0];
        private int sortingLayerIDField;

        public bool enabled
        {
            get { return enabledField; }
            set { enabledField = value; }
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID
        {
            get { return sortingLayerIDField; }
            set { sortingLayerIDField = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        public Material sharedMaterial
        {
            get { return sharedMaterialsField.Length > 0 ? sharedMaterialsField[0] : null; }
            set
            {
                if (sharedMaterialsField.Length == 0)
                {
                    sharedMaterialsField = new Material[1];
                    instanced = new bool[1];
                }
                sharedMaterialsField[0] = value;
                instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])sharedMaterialsField.Clone(); }
            set
            {
                sharedMaterialsField = value != null ? (Material[])value.Clone() : new Material[0];
                instanced = new bool[sharedMaterialsField.Length];
            }
        }

        /// <summary>Like the engine: the first read makes a copy of the shared material that only this renderer uses.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterialsField.Length == 0)
                {
                    return null;
                }
                InstanceAt(0);
                return sharedMaterialsField[0];
            }
            set
            {
                sharedMaterial = value;
                if (instanced.Length > 0)
                {
                    instanced[0] = true;
                }
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < sharedMaterialsField.Length; i++)
                {
                    InstanceAt(i);
                }
                return (Material[])sharedMaterialsField.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < instanced.Length; i++)
                {
                    instanced[i] = true;
                }
            }
        }

        private void InstanceAt(int index)
        {
            if (index >= instanced.Length)
            {
                Array.Resize(ref instanced, sharedMaterialsField.Length);
            }
            if (!instanced[index] && sharedMaterialsField[index] != null)
            {
                var source = sharedMaterialsField[index];
                var copy = new Material(source);
                copy.name = source.name + " (Instance)";
                sharedMaterialsField[index] = copy;
            }
            instanced[index] = true;
        }

        /// <summary>World bounds: the local bounds of what is drawn, through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = GetLocalBounds();
                var t = transform;
                if (t == null)
                {
                    return local;
                }
                Vector3 min = local.min;
                Vector3 max = local.max;
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 hi = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    var world = t.TransformPoint(corner);
                    lo = new Vector3(Math.Min(lo.x, world.x), Math.Min(lo.y, world.y), Math.Min(lo.z, world.z));
                    hi = new Vector3(Math.Max(hi.x, world.x), Math.Max(hi.y, world.y), Math.Max(hi.z, world.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        internal virtual Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds GetLocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                return filter.sharedMesh.bounds;
            }
            return base.GetLocalBounds();
        }
    }

    public sealed partial class MeshFilter : Component
    {
        private Mesh sharedMeshField;
        [NonSerialized] private bool meshInstanced;

        public Mesh sharedMesh
        {
            get { return sharedMeshField; }
            set
            {
                sharedMeshField = value;
                meshInstanced = false;
            }
        }

        /// <summary>Like the engine: the first read copies a shared mesh for this filter alone (a new mesh when there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMeshField == null)
                {
                    sharedMeshField = new Mesh();
                    meshInstanced = true;
                }
                else if (!meshInstanced)
                {
                    var copy = sharedMeshField.Copy();
                    copy.name = sharedMeshField.name + " Instance";
                    sharedMeshField = copy;
                    meshInstanced = true;
                }
                return sharedMeshField;
            }
            set
            {
                sharedMeshField = value;
                meshInstanced = true;
            }
        }
    }

    public sealed partial class SpriteRenderer : Renderer
    {
        private Sprite spriteField;
        private Vector2 sizeField;

        public SpriteRenderer()
        {
            sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        }

        public Sprite sprite
        {
            get { return spriteField; }
            set
            {
                spriteField = value;
                if (value != null && drawMode == SpriteDrawMode.Simple)
                {
                    sizeField = value.bounds.size;
                }
            }
        }

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        public Vector2 size
        {
            get { return sizeField; }
            set { sizeField = value; }
        }

        internal override Bounds GetLocalBounds()
        {
            if (drawMode != SpriteDrawMode.Simple)
            {
                return new Bounds(Vector3.zero, new Vector3(sizeField.x, sizeField.y, 0f));
            }
            return spriteField != null ? spriteField.bounds : base.GetLocalBounds();
        }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public LineRenderer()
        {
            sharedMaterial = new Material(Shader.Find("Default-Line")) { name = "Default-Line" };
        }

        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; }

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetPositions(Vector3[] newPositions)
        {
            int n = Math.Min(newPositions.Length, positions.Length);
            Array.Copy(newPositions, positions, n);
        }

        /// <summary>
        /// Only the positions are measured, so the line's width adds nothing to the bounds here.
        /// Unity's line bounds take the width into account.
        /// </summary>
        internal override Bounds GetLocalBounds()
        {
            if (positions.Length == 0)
            {
                return base.GetLocalBounds();
            }
            Vector3 lo = positions[0];
            Vector3 hi = positions[0];
            foreach (var p in positions)
            {
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public sealed partial class TrailRenderer : Renderer
    {
        /// <summary>
        /// This body is empty because no trail points are kept here. Unity's Clear removes all the
        /// points of the trail.
        /// </summary>
        public void Clear()
        {
        }
    }

    public sealed partial class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
    }

    public sealed partial class Cloth : Component
    {
        public float worldVelocityScale { get; set; } = 0.5f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
