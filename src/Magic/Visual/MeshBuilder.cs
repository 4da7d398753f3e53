/*
 * Builds a mesh for a GameObject in one of several modes and hands it to the MeshFilter and
 * MeshRenderer. Each mode has its own serializable parameter class. MeshBuilder.CompleteBuildMesh
 * (or UpdateMesh) caches components in ComponentsCheck, and BuildInitialMesh destroys the previous
 * shared mesh and builds a new one. The sources are a copied linked mesh, the points of a
 * PolygonCollider2D, a sprite's geometry or a generated grid. The result is flagged DontSave and
 * assigned with the material. The MeshBuildType setter makes sure the parameter object for the
 * chosen mode exists. MeshBuilderSettingAccess lazily loads a shared settings asset from
 * Resources.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Magic.Helpers;


namespace Magic.Visual
{
    [System.Serializable]
    public class FromMeshParameters
    {
        /// <summary>
        /// Never used directly: CopyMesh makes a copy, so the asset itself is not destroyed by the
        /// next rebuild.
        /// </summary>
        public Mesh meshLinked;
    }

    [System.Serializable]
    public class ProceduralSmoothMeshParameters
    {
        public Magic.Helpers.MagicMesh.MeshBuilding_Type meshBuildingType;
        public float featherOffset;
        public float borderZoffset;
        public Color featherVertexRGB;
        public float offsetFromPoints;
        public float uvOffsetX;
        public float uvOffsetY;
        public int step = 1;
        public float stepAlpha = 1;
        public float uvScale = 0.005f;
        public float uvRatio = 1;
    }

    [System.Serializable]
    public class ProceduralEdgeParameters
    {
        public Magic.Helpers.MagicMesh.MeshBuilding_Type meshBuildingType;
        public float featherOffset;
        public float offsetFromPoints;
        public float uvOffsetX;
        public float uvOffsetY;
        public float uvScale = 0.005f;
        public float uvRatio = 1;
    }

    [System.Serializable]
    public class ProceduralGridParameters
    {
        /// <summary>
        /// Sampled once per grid column to set that column's vertex alpha.
        /// </summary>
        public AnimationCurve amplitude;
     
        public Sprite sprite;
        public bool flipX = false;
        public bool flipY = false;
        public int resolutionX = 10;
        public int resolutionY = 10;
        public Vector2 tiling = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public bool isFront = true;
        public float amplitudeMultiply = 1;

        /// <summary>
        /// If no curve was set, it defaults to a single key of 1, so every column gets alpha
        /// amplitudeMultiply.
        /// </summary>
        public ProceduralGridParameters()
        {
            if(amplitude == null)
            {
                amplitude = new AnimationCurve(new Keyframe(0, 1));
            }
        }
    }

    [System.Serializable]
    public class SpriteParameters
    {
        public Sprite sprite;
        public bool flipX;
        public bool flipY;
    }

    [System.Serializable]
    public class MeshOrderingTweakParameters
    {
        public float z;
    }

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class MeshBuilder : MonoBehaviour, IColor
    {
        /// <summary>
        /// Backing field for MeshBuildType; BuildInitialMesh and ComponentsCheck read it directly,
        /// so set it through the property to keep the parameter objects in step.
        /// </summary>
        [SerializeField, HideInInspector]
        private MeshBuilder_Type meshBuildType;

        [Header("Mesh Building : Global ")]
        [CustomToolTip("DO NOT USE THIS COMPONENT! USE MeshBuilderV3 INSTEAD", 100)]
        // commons properties
        public Material material;
        [HideInInspector]
        public bool isDynamic = false;

        // mesh building + parameters Union
        [HideInInspector]
        public FromMeshParameters fromMeshParameters;
        [HideInInspector]
        public ProceduralSmoothMeshParameters proceduralSmoothMeshParameters;
        [HideInInspector]
        public ProceduralGridParameters proceduralGridParameters;
        [HideInInspector]
        public ProceduralEdgeParameters proceduralEdgeParameters;
        [HideInInspector]
        public SpriteParameters spriteParameters;

        /// <summary>
        /// Cached source of points: the polygon collider for the smooth mesh. Each collider is made
        /// a trigger when it is first fetched.
        /// </summary>
        [SerializeField, HideInInspector]
        private PolygonCollider2D myPc2;
        [SerializeField, HideInInspector]
        private EdgeCollider2D myEc2;


        [SerializeField, HideInInspector]
        private MeshFilter myMeshFilter;

        /// <summary>
        /// HDR colour written as vertex colour by the sprite and grid modes, and passed through
        /// myColor to the smooth mesh.
        /// </summary>
        [ColorUsage(true, true, 0f, 1000f, 0.0f, 1000f)]
        public Color color = Color.white;

        public Color myColor
        {
            set
            {
                color = value;
            }
            get { return color; }
        }

        /// <summary>
        /// This auto-property is not serialized, so it stays null until ComponentsCheck runs;
        /// OnEnable and RemoveMesh depend on that.
        /// </summary>
        public MeshRenderer myMeshRenderer { get; set; }


#region PropertyBuilder

        [HideInInspector]
        public MeshBuilder_Type MeshBuildType
        {
            // A new parameter object is made only when the target's is null. CleanParameters runs
            // first, so switching modes drops the other modes' settings, while reselecting a mode
            // keeps its existing settings.
            set
            {
            
                switch (value)
                {
                    case MeshBuilder_Type.fromMeshParameter:
                        if (fromMeshParameters == null)
                        {
                            CleanParameters();
                            fromMeshParameters = new FromMeshParameters();
                        }
                        break;

                    case MeshBuilder_Type.proceduralSmoothMesh:
                        if (proceduralSmoothMeshParameters == null)
                        {
                            CleanParameters();
                            proceduralSmoothMeshParameters = new ProceduralSmoothMeshParameters();
                        }

                        break;
                    case MeshBuilder_Type.proceduralGrid:
                        if (proceduralGridParameters == null)
                        {
                            CleanParameters();
                            proceduralGridParameters = new ProceduralGridParameters();
                        }

                        break;
                    case MeshBuilder_Type.proceduralEdge:
                        if (proceduralEdgeParameters == null)
                        {
                            CleanParameters();
                            proceduralEdgeParameters = new ProceduralEdgeParameters();


                            
                        }
                        break;
                    case MeshBuilder_Type.sprite:
                        if (spriteParameters == null)
                        {
                            CleanParameters();
                            spriteParameters = new SpriteParameters();
                        }
                        break;
               
                } 

                


                this.meshBuildType = value;
            }
            get { return this.meshBuildType; }
        }

        #endregion


        #region callback


        void Awake()
        {
            
        }

        /// <summary>
        /// Nulls every parameter object; it is called from the MeshBuildType setter before the one
        /// for the new mode is created.
        /// </summary>
        public void CleanParameters()
        {
            Magic.Helpers.MagicDebug.DebugLog("CleanParameters " + this.gameObject.name);
            proceduralEdgeParameters = null;
            proceduralSmoothMeshParameters = null;
            proceduralGridParameters = null;
            spriteParameters = null;
            fromMeshParameters = null;
        }

        #endregion


        #region Generation
        /// <summary>
        /// Needs ComponentsCheck to have run first, because both cached references are used without
        /// checks.
        /// </summary>
        public void RemoveMesh()
        {
            myMeshFilter.sharedMesh = null;
            myMeshRenderer.material = null;
        }

        /// <summary>
        /// Full rebuild. If BuildInitialMesh returns null, the old mesh has already been destroyed
        /// and nothing new is assigned.
        /// </summary>
        public void CompleteBuildMesh()
        {
            ComponentsCheck();

            Mesh currentMesh = BuildInitialMesh();

            if (currentMesh != null)
            {

                currentMesh = ApplyMeshModification(currentMesh);

                if (isDynamic)
                {
                    currentMesh.MarkDynamic();
                }

                myMeshFilter.sharedMesh = currentMesh;

                myMeshRenderer.material = material;

                // DontSave replaces the HideInHierarchy flag set during the build, so the
                // generated mesh is not written into the scene and must be rebuilt after loading.
                currentMesh.hideFlags = HideFlags.DontSave;
            }



        }

        /// <summary>
        /// Fills the caches only when they are empty; a collider is fetched only when its mode is
        /// active.
        /// </summary>
        private void ComponentsCheck()
        {
            if (myMeshFilter == null)
            {
                myMeshFilter = GetComponent<MeshFilter>();
            }

            if (myMeshRenderer == null)
            {
                myMeshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();
            }

            if (meshBuildType == MeshBuilder_Type.proceduralSmoothMesh && myPc2 == null)
            {
                myPc2 = GetComponent<PolygonCollider2D>();
                myPc2.isTrigger = true;
            }

            if (meshBuildType == MeshBuilder_Type.proceduralEdge && myEc2 == null)
            {
                myEc2 = GetComponent<EdgeCollider2D>();
                myEc2.isTrigger = true;
            }
        }


        private Mesh ApplyMeshModification(Mesh currentMesh)
        {
            Debug.LogError("DONT USE OLD MESHBUILDER " + name);
            return currentMesh;
        }

        /// <summary>
        /// No case builds a mesh for proceduralEdge, so that mode ends with null.
        /// </summary>
        private Mesh BuildInitialMesh()
        {
            Mesh currentMesh = null;

            // The old mesh is destroyed before every rebuild, so repeated builds do not pile up
            // mesh objects.
            if (myMeshFilter.sharedMesh)
            {
                MagicGameObject.Destroy(myMeshFilter.sharedMesh);
            }



            switch (meshBuildType)
            {
                case MeshBuilder_Type.fromMeshParameter:
                    // The linked mesh is copied because the next rebuild destroys whatever the
                    // filter holds.
                    currentMesh = CopyMesh(fromMeshParameters.meshLinked);
                    break;
                case MeshBuilder_Type.proceduralSmoothMesh:
                    if (myPc2 == null)
                    {
                        myPc2 = GetComponent<PolygonCollider2D>();
                        myPc2.isTrigger = true;
                    }
                    MagicDebug.Assert(myPc2 == null,"no polygonCollider in MeshBuilder of type proceduralPolyGon");
                    // The struct is declared without new, so every field must be assigned before
                    // BuildMesh is called; featherXratio is fixed at 1.
                    Magic.Helpers.MagicMesh.MeshBuilding_Param param;
                    param.featherOffset = proceduralSmoothMeshParameters.featherOffset;
                    param.uvOffsetX = proceduralSmoothMeshParameters.uvOffsetX;
                    param.uvOffsetY = proceduralSmoothMeshParameters.uvOffsetY;
                    param.uvRatio = proceduralSmoothMeshParameters.uvRatio;
                    param.uvScale = proceduralSmoothMeshParameters.uvScale;
                    param.vertexColor = myColor;
                    param.offsetFromPoint = proceduralSmoothMeshParameters.offsetFromPoints;
                    param.featherXratio = 1;


                    currentMesh = Magic.Helpers.MagicMesh.BuildMesh(myPc2.points, param, null);
                    break;


                case MeshBuilder_Type.proceduralGrid:
                    currentMesh = CreatePlane();
                    break;
                case MeshBuilder_Type.sprite:
                    Sprite s = spriteParameters.sprite;
                    if (s == null)
                    {
                        currentMesh = null;
                    }
                    else
                    {
                        // A flip negates the x or y of each vertex, mirroring the sprite around
                        // its pivot; the UVs are left as they are.
                        Vector3[] vertices = Magic.Helpers.MagicUtility.toVector3Array(s.vertices);
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            if (spriteParameters.flipX)
                            {
                                vertices[i].x *= -1;
                            }
                            if (spriteParameters.flipY)
                            {
                                vertices[i].y *= -1;
                            }
                        }
                        // One entry per sprite vertex, every one set to the component colour.
                        Color[] colors = new Color[s.vertices.Length];
                        for(int i = 0 ; i < s.vertices.Length; i++)
                        {
                            colors[i] = color;
                        }

                        currentMesh = new Mesh();
                        currentMesh.vertices = vertices;
                        currentMesh.triangles = Magic.Helpers.MagicUtility.ToInt(s.triangles);
                        currentMesh.colors = colors;
                        currentMesh.uv = s.uv;
                        s = null;
                        currentMesh.RecalculateBounds();
                        break;
                    }


                break;
                default:
                    break;


            };

            if (currentMesh != null)
            {
                currentMesh.hideFlags = HideFlags.HideInHierarchy;

            }

            return currentMesh;
        }


        /// <summary>
        /// Copies vertices, triangles, uv, normals, colors and tangents into a new Mesh; other data
        /// of the source is not carried over.
        /// </summary>
        private Mesh CopyMesh(Mesh mesh)
        {
            if (!mesh)
                return null;

            Mesh newMesh = new Mesh();
            newMesh.vertices = mesh.vertices;
            newMesh.triangles = mesh.triangles;
            newMesh.uv = mesh.uv;
            newMesh.normals = mesh.normals;
            newMesh.colors = mesh.colors;
            newMesh.tangents = mesh.tangents;
            return newMesh;
        }

        /// <summary>
        /// Builds a resolutionX by resolutionY grid of vertices with per-column alpha and UVs
        /// covering the sprite's rect, then makes two triangles for each cell.
        /// </summary>
        private Mesh CreatePlane()
        {
            // pixelPerUnit actually holds 1/texture size, which converts sprite rect pixels into
            // 0–1 texture coordinates; without a sprite every value falls back to one.
            Vector2 pixelPerUnit = (proceduralGridParameters.sprite) ? new Vector2(1f / proceduralGridParameters.sprite.texture.width, 1f / proceduralGridParameters.sprite.texture.height) : Vector2.one;
            Vector2 offset = (proceduralGridParameters.sprite) ? new Vector2(proceduralGridParameters.sprite.rect.position.x * pixelPerUnit.x, proceduralGridParameters.sprite.rect.position.y * pixelPerUnit.y) : Vector2.zero;
            Vector2 spriteSize = (proceduralGridParameters.sprite) ? new Vector2(proceduralGridParameters.sprite.rect.width * pixelPerUnit.x, proceduralGridParameters.sprite.rect.height * pixelPerUnit.y) : Vector2.one;
          //https://forum.unity.com/threads/get-sprite-dimensions-in-world-units.367260/
            float ppu = (proceduralGridParameters.sprite) ? 1 / ((proceduralGridParameters.sprite.rect.width) / proceduralGridParameters.sprite.bounds.size.x) : 100;
            // ppu is world units per pixel, so size.x = ppu × texture width. Without a sprite this
            // is 100 / 1 = 100 on each side.
            Vector3 size = new Vector3(ppu / pixelPerUnit.x, ppu / pixelPerUnit.y, 10);
            // For a grid of 10 by 10 with no sprite, the step is 100 / 9 ≈ 11.11 units and the UV
            // step is 1/9.
            Vector2 increment = new Vector2(size.x / (proceduralGridParameters.resolutionX - 1), size.y / (proceduralGridParameters.resolutionY - 1));
            Vector2 incrementUV = new Vector2(1f / (proceduralGridParameters.resolutionX - 1), 1f / (proceduralGridParameters.resolutionY - 1));
            int arraySize = proceduralGridParameters.resolutionX * proceduralGridParameters.resolutionY;
            // Scales the sprite's pixel pivot to the grid's size; without a sprite the offset is
            // 0.5 on every axis.
            Vector3 pivot = (proceduralGridParameters.sprite) ? new Vector3((size.x * proceduralGridParameters.sprite.pivot.x / (proceduralGridParameters.sprite.rect.width)), (size.y * proceduralGridParameters.sprite.pivot.y / proceduralGridParameters.sprite.rect.height), 0) : new Vector3(0.5f, 0.5f, 0.5f);

            Vector3[] vertices = new Vector3[arraySize];
            Vector2[] uvs = new Vector2[arraySize];
            Color[] colors = new Color[arraySize];

            // Columns sample the curve at x/resolutionX, so with 10 columns the times are 0 to 0.9
            // and never 1.
            var inc = 1f / proceduralGridParameters.resolutionX;
            for (int x = 0; x < proceduralGridParameters.resolutionX; x++)
            {
                var alpha = new Color(color.r, color.g, color.b, proceduralGridParameters.amplitude.Evaluate(x * inc) * proceduralGridParameters.amplitudeMultiply);
                for (int y = 0; y < proceduralGridParameters.resolutionY; y++)
                {
                    // Front grids lie in the xy plane with the pivot subtracted; other grids lie
                    // in the xz plane with no pivot.
                    Vector3 vertex = proceduralGridParameters.isFront ? new Vector3(x * increment.x, y * increment.y, 0) - pivot : new Vector3(x* increment.x, 0, y* increment.y);
                    // The flip swaps the index for (resolution-1) minus the index. With no sprite,
                    // tiling 1 and 10 columns, x = 9 gives u = 9 × 1/9 = 1, and flipX makes x = 0
                    // give 1.
                    Vector2 uv = new Vector2((proceduralGridParameters.flipX ? x * -1 + (proceduralGridParameters.resolutionX - 1) : x) * spriteSize.x * proceduralGridParameters.tiling.x * incrementUV.x + offset.x + proceduralGridParameters.offset.x, (proceduralGridParameters.flipY ? y * -1 + (proceduralGridParameters.resolutionY - 1) : y) * spriteSize.y *proceduralGridParameters.tiling.y * incrementUV.y + offset.y + proceduralGridParameters.offset.y);
                    // Row-major order: with 10 columns, vertex (x=2, y=3) goes to index 32.
                    var index = x + y * proceduralGridParameters.resolutionX;

                    uvs[index] = uv;
                    vertices[index] = vertex;
                    colors[index] = alpha;
                }
            }

            // Only (resolutionX-1) × (resolutionY-1) × 6 entries are written, and the rest stay 0.
            int[] triangles = new int[arraySize * 6];
            int tri = 0;
            for (int x = 0; x < proceduralGridParameters.resolutionX - 1; x++)
            {
                for (int y = 0; y < proceduralGridParameters.resolutionY - 1; y++)
                {
                    // For cell (0,0) with 10 columns this writes triangles 0,10,1 and 10,11,1.
                    triangles[tri++] = x + y * proceduralGridParameters.resolutionX;
                    triangles[tri++] = x + ((y + 1) * proceduralGridParameters.resolutionX);
                    triangles[tri++] = x + 1 + (y * proceduralGridParameters.resolutionX);

                    triangles[tri++] = x + ((y + 1) * proceduralGridParameters.resolutionX);

                    triangles[tri++] = x + 1 + ((y + 1) * proceduralGridParameters.resolutionX);
                    triangles[tri++] = x + 1 + (y * proceduralGridParameters.resolutionX);
                }
            }
            var mesh = new Mesh
            {
                vertices = vertices,
                uv = uvs,
                triangles = triangles,
                colors = colors
            };
            return mesh;
        }

        #endregion

        #region auxlary

        /// <summary>
        /// Detaches the mesh without destroying it, unlike OnDestroy.
        /// </summary>
        public void CleanUp()
        {
            MagicDebug.DebugLog("cleanup " + this.gameObject.name);
            if (myMeshFilter != null)
            {
                myMeshFilter.sharedMesh = null;
            }
        }


        #endregion

        /// <summary>
        /// Turns the renderer back on when the component is enabled; it is skipped if
        /// ComponentsCheck has not cached it yet.
        /// </summary>
        public void OnEnable()
        {
            if (myMeshRenderer)
            {
                myMeshRenderer.enabled = true;
            }
        }

        public void UpdateMesh()
        {
            CompleteBuildMesh();
        }

        /// <summary>
        /// Destroys the generated mesh along with the component and sets the filter's and
        /// renderer's hideFlags to None.
        /// </summary>
        private void OnDestroy()
        {
            if (myMeshFilter)
            {
                MagicGameObject.Destroy(myMeshFilter.sharedMesh);
            }
            if (myMeshFilter)
            {
                myMeshFilter.hideFlags = HideFlags.None;
            }
            if (myMeshRenderer)
            {
                myMeshRenderer.hideFlags = HideFlags.None;
            }
        }
    }
}

/// <summary>
/// Asset holding a default curve, reached through MeshBuilderSettingAccess.param.
/// </summary>
[SerializeField]
public class MeshBuilderSetting : ScriptableObject
{
    public AnimationCurve DefaultVertexModifierCurve;
}

public static class MeshBuilderSettingAccess
{
    private const string MeshBuilderSetting_NAME = "MeshBuilderParam";
    static MeshBuilderSetting meshBuilderSetting;

    public static MeshBuilderSetting param
    {
        get
        {
            // Unity's bool check also treats a destroyed asset as missing, so the load is tried
            // again. If the load fails, a message is logged and null is returned; the setter can
            // replace the cached asset.
            if (!meshBuilderSetting)
            {
                meshBuilderSetting = Resources.Load(MeshBuilderSetting_NAME) as MeshBuilderSetting;
                if (!meshBuilderSetting)
                {
                    Magic.Helpers.MagicDebug.DebugLog("Cannot find Polyline2DParam, check path");
                }
            }
            return meshBuilderSetting;
        }
        set
        {
            meshBuilderSetting = value;
        }
    }

}
