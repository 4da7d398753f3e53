/*
 * Settings asset holding a debug material, three default animation curves, render textures,
 * shaders and materials for rendering, frieze meshes, and pooling and debug flags. The static
 * instance property keeps no reference of its own: it returns whatever
 * GlobalParam.GlobalEditorParam currently holds.
 */
using UnityEngine;

[SerializeField]
public class GlobalEditorParam : ScriptableObject
{
    public enum BundleCompression
    {
        normal,
        LZ4,
        noCompression
    }

    public Material vertexColorUVDebugMat;

    /// <summary>
    /// Header attributes only label groups of fields in the inspector; they change no values.
    /// </summary>
    [Header("Curves")]
    public AnimationCurve defaultRandomCurve1;
    public AnimationCurve defaultRandomCurve2;
    public AnimationCurve defaultRandomCurve3;

    [Header("Rendering")]
    public RenderTexture fogRampRt;
    public RenderTexture shadowRt;
    public RenderTexture shadowRampRt;
    public RenderTexture lutRt;
    public Shader blend2Textures;
    public Shader blend2TexturesAlpha;
    public Shader shadowRenderingShader;
    public Shader spineShader;
    public Material velocityMaterial;
    public Material clippingMaterial;
    public bool godModeInvisible;
    [Header("Frieze")]
    public Mesh horizontal;
    public Mesh vertical;
    public Mesh roof;
    public Mesh exteriorCorner;
    public Mesh interiorCorner;
    public Mesh horizontalEdge;
    public Mesh verticalEdge;

    [Header("Pooling")]
    public bool desactivateAllPooling = false;

    [Header("Debug")]
    public Shader characterV3;
    public bool debug1;
    public bool debug2;
    public bool debug3;
    public bool debug4;
    public bool debug5;
    public bool logLoadInfo;
    public bool logPoolInfo;

    public static GlobalEditorParam instance
    {
        get
        {
            return GlobalParam.GlobalEditorParam;
        }
    }
}
