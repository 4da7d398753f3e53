/*
 * Replaces the incoming mesh with a cloud of textured quads, one per sampled vertex whose normal
 * does not point clearly backward and whose z is at least zLimit. ApplyModification takes every
 * densityDivision-th vertex and sorts the samples by z. It builds one quad per sample with
 * CreatePlaneMesh, then concatenates the quads into single vertex, color, UV and triangle arrays
 * on the ref mesh. A System.Random reseeded with 0 on each call drives size, tint and sprite row,
 * so the same input gives the same cloud.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class Cloud3D_V2 : MonoBehaviour, IMeshModifer
    {
        /// <summary>
        /// Quad size is minimal plus a random share of randomFactor, so the defaults give sizes
        /// from 10 up to just under 15.
        /// </summary>
        [Header("Particules size")]
        public float minimal = 10;
        public float randomFactor = 5;

		[Range(0f, 128f)]
        public float zLimit = 0;

        [Range(0,1)]
        public float rimScale = 0.2f;

        /// <summary>
        /// Sampling stride over the source vertices; ApplyModification raises values below 1 to 1
        /// and stores that back in this field.
        /// </summary>
        [Range(1, 32)]
        public int densityDivision = 2;

        [Header("Material &  Colors")]
        [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
        public Color mainColor = Color.white;

        public Color randomColorA;
        public Color randomColorB;
        public float randomColorIntensity;

        [Header("Sprite Animation")]
        public int framesX;
        public int framesY;

        private float framesXinv;
        private float framesYinv;
        private float offsetTextureX;
        private float offsetTextureY;
        private int countFrameX;

        /// <summary>
        /// Set by Initialize and never cleared, so framesXinv and framesYinv keep the framesX and
        /// framesY values seen on the first call.
        /// </summary>
        private bool isInitialized = false;

        public int priority { get { return 10; } }

        private struct Vertex
        {
            public Vector3 pos;
            public readonly Vector3 norm;
            public readonly Color col;

            public Vertex(Vector3 pos, Vector3 norm, Color col)
            {
                this.pos = pos;
                this.norm = norm;
                this.col = col;
            }
        }

        /// <summary>
        /// Recreated with seed 0 at the start of every ApplyModification; CreatePlaneMesh reads
        /// from it, so it must only be called after that reset.
        /// </summary>
        private System.Random ran;
        public void Awake()
        {
            gameObject.tag = "DynamicArt";
        }

        void Start()
        {
            // Keeps layer 29 as set and moves any other layer to 1, then flattens the object's z
            // scale to 0. Because of ExecuteInEditMode, this also runs in the editor.
            if (gameObject.layer != 29)
            {
                gameObject.layer = 1;
            }

            Vector3 scale = transform.localScale;
            transform.localScale = new Vector3(scale.x, scale.y, 0);

        }

        void Initialize()
        {
            framesXinv = 1f / framesX;
            framesYinv = 1f / framesY;
            isInitialized = true;
        }
        MeshBuilderV3.MyMesh CreatePlaneMesh(Vertex vertex, Quaternion orientation, float scale, float rim)
        {
            // Example: scale 12 with rim 0.1 and rimScale 0.2 gives realRim 2.4 and xScale
            // Lerp(2.4, 12, 0.75) = 9.6. The quad is then 19.2 wide and 4.8 tall in the oriented
            // frame, with its upper corners offset 1.2 toward negative z.
            float realRim = scale * Mathf.Max(rim, rimScale);
            float xScale = Mathf.Lerp(realRim, scale, 0.75f);

            Vector3[] vertices = {
                (orientation * new Vector3(xScale, -realRim, 0)) +  vertex.pos,
                (orientation * new Vector3(xScale, realRim, -realRim * 0.5f)) + vertex.pos ,
                (orientation * new Vector3(-xScale, -realRim, 0)) +  vertex.pos,
                (orientation * new Vector3(-xScale, realRim, -realRim * 0.5f)) +  vertex.pos
            };

            // Each corner takes its own random draw, so the four corners of a quad can differ in
            // tint. A randomColorIntensity of 0 keeps the vertex color and 1 uses only the random
            // blend; both are multiplied by mainColor.
            Color[] colors = {
                Color.Lerp(vertex.col, Color.Lerp(randomColorA, randomColorB, (float) ran.NextDouble()), randomColorIntensity) * mainColor, 
                Color.Lerp(vertex.col, Color.Lerp(randomColorA, randomColorB, (float) ran.NextDouble()), randomColorIntensity)* mainColor,
                Color.Lerp(vertex.col, Color.Lerp(randomColorA, randomColorB, (float) ran.NextDouble()), randomColorIntensity)* mainColor, 
                Color.Lerp(vertex.col, Color.Lerp(randomColorA, randomColorB, (float) ran.NextDouble()), randomColorIntensity) * mainColor
            };

            Vector2 leftBottomUV = new Vector2(framesXinv, framesYinv);
            // Picks a whole sprite-sheet row: with framesY 4 and a draw of 0.6, the offset is 2/4
            // = 0.5. The column is always the first one, from 0 to 1/framesX.
            float randomOffset = (int)(((float)ran.NextDouble()) * framesY) / (float)framesY;

            // Corners 0 and 1 (positive x) get u = 1/framesX and corners 2 and 3 get u = 0. The
            // lower corners get the row's top v and the upper corners its bottom v.
            Vector2[] uv = {
                new Vector2(leftBottomUV.x, leftBottomUV.y + randomOffset),
                new Vector2(leftBottomUV.x, randomOffset),
                new Vector2(0, leftBottomUV.y + randomOffset),
                new Vector2(0, randomOffset)
            };

            int[] tri = {// lower left triangle
                                0, 1, 2,
                                // upper right triangle
                                2, 1, 3 };

            MeshBuilderV3.MyMesh resultMesh = new MeshBuilderV3.MyMesh
            {
                vertices = vertices,
                colors = colors,
                uv = uv,
                triangles = tri
            };

            return resultMesh;
        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshCloud )
        {
            if (!isInitialized)
            {
                Initialize();
            }


            Vector3[] meshVertices = meshCloud.vertices;
            Color[] meshColors = meshCloud.colors;
            Vector3[] meshNormals = meshCloud.normals;

            List<Vertex> vertices = new List<Vertex>();
            ran = new System.Random(0);


            // Check that we have access to necessary data
            if (meshColors.Length != meshVertices.Length)
            {
                // On a count mismatch the mesh is returned unchanged. Normals are indexed the same
                // way and are expected to match the vertex count too.
                MagicDebug.DebugLogError("Mesh must have Vertex Color");
                return;
            }

            densityDivision = Mathf.Max(1, densityDivision);
            // Gather necessary vertices
            for (int i = 0; i < meshVertices.Length; i += densityDivision)
            {
                // Vertices whose normal has a forward component below -0.1 are skipped, as are
                // those with z under zLimit.
                var indexProduct = Vector3.Dot(meshNormals[i], Vector3.forward);

                if (indexProduct < -0.1f) { continue; }

                if (meshVertices[i].z < zLimit)
                {
                    continue;
                }


                vertices.Add(new Vertex(meshVertices[i], meshNormals[i], meshColors[i]));
            }

            // z ordering
            vertices.Sort(delegate (Vertex s1, Vertex s2) { return (s1.pos.z).CompareTo(s2.pos.z); });

            // create planes on each vertex
            MeshBuilderV3.MyMesh[] planes = new MeshBuilderV3.MyMesh[vertices.Count];
            // Random draws happen in a fixed order per quad: the size draw while arguments are
            // evaluated, then four color draws and one row draw inside CreatePlaneMesh. Changing
            // this order changes the whole cloud.
            for (int i = 0; i < vertices.Count; i++)
            {
                planes[i] = CreatePlaneMesh(vertices[i], Quaternion.LookRotation(Vector3.forward, vertices[i].norm), ((float)ran.NextDouble()) * randomFactor + minimal, Vector3.Dot(vertices[i].norm, Vector3.forward));
            }

            // create final mesh
            int planesLength = planes.Length * 4 + 1;
            // Four slots per quad plus one extra that keeps default values and is referenced by no
            // triangle; with 3 quads the arrays hold 13 entries.
            Vector3[] finalVertices = new Vector3[planesLength];
            Color[] finalColors = new Color[planesLength];
            Vector2[] finalUVs = new Vector2[planesLength];
            int[] finalTriangle = new int[planes.Length * 6];

            int curVerticeCount = 0;
            int curIndicesCount = 0;
            for (int curVertice = 0; curVertice < planes.Length; curVertice++)
            {
                for (int curIndices = 0; curIndices < 6; curIndices++)
                {
                    // Indices are offset by four for each earlier quad, so quad 2 yields 8, 9, 10,
                    // 10, 9, 11.
                    finalTriangle[curIndicesCount + curIndices] = (planes[curVertice].triangles[curIndices] + curVerticeCount);
                }
                curIndicesCount += 6;

                finalVertices[curVerticeCount] = planes[curVertice].vertices[0];
                finalColors[curVerticeCount] = planes[curVertice].colors[0];
                finalUVs[curVerticeCount] = planes[curVertice].uv[0];
                curVerticeCount++;
                finalVertices[curVerticeCount] = planes[curVertice].vertices[1];
                finalColors[curVerticeCount] = planes[curVertice].colors[1];
                finalUVs[curVerticeCount] = planes[curVertice].uv[1];
                curVerticeCount++;
                finalVertices[curVerticeCount] = planes[curVertice].vertices[2];
                finalColors[curVerticeCount] = planes[curVertice].colors[2];
                finalUVs[curVerticeCount] = planes[curVertice].uv[2];
                curVerticeCount++;
                finalVertices[curVerticeCount] = planes[curVertice].vertices[3];
                finalColors[curVerticeCount] = planes[curVertice].colors[3];
                finalUVs[curVerticeCount] = planes[curVertice].uv[3];
                curVerticeCount++;
            }

            meshCloud.vertices = finalVertices;
            meshCloud.uv = finalUVs;
            meshCloud.triangles = finalTriangle;
            meshCloud.colors = finalColors;
        }

        public bool HasModifications()
        {
            return false;
        }

    }
}
