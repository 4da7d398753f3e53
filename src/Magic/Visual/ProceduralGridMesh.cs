/*
 * Builds a flat grid mesh of resolutionX by resolutionY vertices. The grid either faces +Z
 * (isFront) or lies flat in the XZ plane. UVs map onto the sprite's rect inside its texture, or
 * onto the whole texture when there is no sprite. Vertex colours use color, with an alpha that
 * follows the amplitude curve along X. Awake makes sure a curve exists and then calls BuildMesh.
 * BuildMesh caches the filter and renderer and falls back to a global debug material. Initialize
 * then assigns that material in edit mode and puts a freshly built plane on the MeshFilter.
 */
using System;
using Magic.Tools;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(RuntimeSavableObject))]
    [ExecuteInEditMode]
    [Obsolete]
    public class ProceduralGridMesh : MonoBehaviour, IColor
    {
        [ColorUsage(false, true, -1, 5, -1, 5)]
        public Color color = new Color(.5f, .5f, .5f, 1);

        [Header("Mesh")]
        [Range(2, 100)]
        public int resolutionX = 10;
        [Range(2, 100)]
        public int resolutionY = 10;

        [Header("Flip")]
        public bool flipX;
        public bool flipY;

        public Vector2 tiling = Vector2.one;
        public Vector2 offset = Vector2.zero;

        [Header("Material")]
        public Material material;

        public Sprite sprite;

        [Header("Orientation")]
        public bool isFront = true;

        [Header("Orientation")]
        public AnimationCurve amplitude;

        [Range(0, 10)]
        public float amplitudeMultiply = 1;

        private MeshFilter myMeshFilter;

        private MeshRenderer myMeshRenderer;

        private MeshDeformer myMeshDeformer;

        public Color myColor
        {
            get { return color; }
            set { color = value; }
        }

        private void Awake()
        {
            if (amplitude == null)
            {
                // A curve with a single key evaluates to 1 at every time, so by default every
                // column's alpha equals amplitudeMultiply.
                amplitude = new AnimationCurve(new Keyframe(0, 1));
            }
            BuildMesh();
        }

        public void BuildMesh()
        {
            if (!myMeshFilter)
                myMeshFilter = GetComponent<MeshFilter>();

            if (!myMeshRenderer)
                myMeshRenderer = GetComponentInChildren<MeshRenderer>();

            if (!material)
                material = GlobalParam.GlobalEditorParam.vertexColorUVDebugMat;
            Initialize();
        }

        public void Initialize()
        {
            myMeshDeformer = GetComponent<MeshDeformer>();

            // The material is pushed to the renderer only outside play mode. In play mode, the
            // renderer keeps whatever material it already has.
            if (!Application.isPlaying)
                myMeshRenderer.sharedMaterial = material;

            myMeshFilter.mesh = CreatePlane();
        }

        //Create a procedural plane when we want
        private Mesh CreatePlane()
        {
            if (!material)
                BuildMesh();

            // One over the texture's pixel size converts pixel coordinates to 0..1 UV space.
            // Without a sprite, the scale is 1, so the UV span is the full texture.
            Vector2 uvScale = sprite
                ? new Vector2(1.0f / sprite.texture.width, 1.0f / sprite.texture.height)
                : Vector2.one;
            // The sprite rect's position and size, expressed in UV units. Example: with a
            // 512-pixel-wide texture and a rect at x 128 with width 256, the offset is 0.25 and
            // the size is 0.5.
            Vector2 spriteOffset = sprite ? new Vector2(sprite.rect.position.x * uvScale.x, sprite.rect.position.y * uvScale.y) : Vector2.zero;
            Vector2 spriteSize = sprite ? new Vector2(sprite.rect.width * uvScale.x, sprite.rect.height * uvScale.y) : Vector2.one;

            // World units per sprite pixel (bounds width divided by rect width in pixels). With no
            // sprite, a fixed 100 is used.
            float scale = sprite ? 1 / (sprite.rect.width / sprite.bounds.size.x) : 100;
            // Dividing by uvScale multiplies by the texture size, so the mesh spans the whole
            // texture at the sprite's pixel density. Example: 100 pixels per unit and a 512-pixel
            // texture give scale 0.01 and a width of 5.12. With no sprite the mesh is 100 by 100.
            Vector3 meshScale = new Vector3(scale / uvScale.x, scale / uvScale.y, 10);
            // Distance between neighbouring vertices. N vertices span N-1 gaps, so with
            // resolutionX 10 and a width of 5.12 the step is 5.12/9.
            Vector2 scaleInc = new Vector2(meshScale.x / (resolutionX - 1), meshScale.y / (resolutionY - 1));
            Vector2 uvInt = new Vector2(1f / (resolutionX - 1), 1f / (resolutionY - 1));

            int nbVertex = resolutionX * resolutionY;

            // The sprite pivot, given in rect pixels, is converted into mesh units so the
            // front-facing grid can be shifted to put the pivot at the origin. With no sprite, a
            // fixed (0.5, 0.5, 0.5) is subtracted instead.
            Vector3 center = sprite ? new Vector3((meshScale.x * sprite.pivot.x) / sprite.rect.width, (meshScale.y * sprite.pivot.y) / sprite.rect.height, 0) : new Vector3(0.5f, 0.5f, 0.5f);

            Vector3[] vertices = new Vector3[nbVertex];
            Vector2[] uv = new Vector2[nbVertex];
            Vector3[] normals = new Vector3[nbVertex];
            Color[] colors = new Color[nbVertex];

            // Curve samples run from 0 to (resolutionX-1)/resolutionX, so the curve's value at
            // time 1 is never read. With resolutionX 10, the last column samples 0.9.
            float inv = 1.0f / (resolutionX);

            int[] triangles = new int[(nbVertex) * 6];

            for (int i = 0; i < resolutionX; i++)
            {
                Color c = new Color(color.r, color.g, color.b, amplitude.Evaluate(i * inv) * amplitudeMultiply);
                for (int j = 0; j < resolutionY; j++)
                {
                    // Only the front-facing layout subtracts center. The flat XZ layout starts at
                    // the local origin.
                    Vector3 pos = isFront ? new Vector3(i * scaleInc.x, j * scaleInc.y, 0) - center : new Vector3(i * scaleInc.x, 0, j * scaleInc.y);
                    // Flipping mirrors the index (i becomes resolutionX-1-i). The UV is index ×
                    // spriteSize × tiling / (resolution-1), plus the sprite and user offsets.
                    // Example: with no flip, tiling 1 and offset 0, the last column lands exactly
                    // on spriteOffset.x + spriteSize.x.
                    Vector2 uwv = new Vector2(((flipX ? i * -1 + resolutionX - 1 : i) * spriteSize.x * tiling.x * uvInt.x) + spriteOffset.x + offset.x,
                        ((flipY ? j * -1 + resolutionY - 1 : j) * spriteSize.y * tiling.y * uvInt.y) + spriteOffset.y + offset.y);
                    Vector3 n = isFront ? new Vector3(0f, 0f, 1) : new Vector3(0f, 1, 0f);

                    // Vertices are stored row by row with X varying fastest. The triangle indices
                    // below use the same i + j*resolutionX layout.
                    int count = i + j * resolutionX;
                    uv[count] = uwv;
                    vertices[count] = pos;
                    normals[count] = n;
                    colors[count] = c;
                }
            }

            int triangleIndex = 0;
            for (int i = 0; i < resolutionX - 1; i++)
            {
                for (int j = 0; j < resolutionY - 1; j++)
                {
                    // Each grid cell gets two triangles. The first is (i,j), (i,j+1), (i+1,j). The
                    // second is (i,j+1), (i+1,j+1), (i+1,j). Both use the same winding.
                    triangles[triangleIndex++] = i + j * resolutionX;
                    triangles[triangleIndex++] = i + (j + 1) * resolutionX;
                    triangles[triangleIndex++] = i + 1 + j * resolutionX;
                    triangles[triangleIndex++] = i + (j + 1) * resolutionX;
                    triangles[triangleIndex++] = i + 1 + (j + 1) * resolutionX;
                    triangles[triangleIndex++] = i + 1 + j * resolutionX;
                }
            }
            // Object initialisers assign in the order written, so vertices are set before
            // triangles. Unity rejects triangle indices that refer to vertices the mesh does not
            // have yet.
            Mesh mesh = new Mesh
            {
                vertices = vertices,
                uv = uv,
                triangles = triangles,
                normals = normals,
                colors = colors,
            };

            return mesh;
        }
    }
}
