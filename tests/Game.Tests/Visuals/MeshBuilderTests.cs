/*
 * Puts a 3 x 3 procedural grid creator and a one-directional alpha modifier on an inactive object,
 * then activates it. The test checks the built mesh's vertices, size, per-vertex alpha and the
 * renderer's material.
 */
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: MeshBuilderV3 builds its mesh from its creator when it wakes, passes it through its
    // modifiers and hands it to the MeshFilter.
    public class MeshBuilderTests
    {
        [Fact]
        public void GridMeshIsBuiltAndFadedByItsAlphaModifier()
        {
            TestWorld.Reset();
            var go = new GameObject("grid");
            go.SetActive(false);
            var grid = go.AddComponent<MeshCreator_ProceduralGrid>();
            grid.resolutionX = 3;
            grid.resolutionY = 3;
            // The builder is read back rather than added, since adding the creator leaves one on
            // the object.
            var builder = go.GetComponent<MeshBuilderV3>();
            builder.myMeshRenderer = go.GetComponent<MeshRenderer>();
            builder.meshBuilderGenericParameters.material = new Material(Shader.Find("Sprites/Default"));
            var alpha = go.AddComponent<AlphaModifierV3>();
            alpha.uniDirectionnal = true;
            alpha.minAlpha = 0f;
            alpha.maxAlpha = 1f;
            alpha.distanceBlendAlpha = 50f;

            go.SetActive(true);

            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.NotNull(mesh);
            Assert.Equal(9, mesh.vertexCount);
            // No sprite: a 100 x 100 plane around its centre.
            Assert.Equal(new Vector3(100f, 100f, 0f), mesh.bounds.size);
            Assert.Equal(Vector3.zero, mesh.vertices[4]);
            // Vertex 4 is the grid's centre (row 1, column 1) and should be fully transparent.
            // Vertex 1 lies 50 units below it, at the blend distance, and vertex 0 lies about 70.7
            // units away at a corner. Both should be fully opaque.
            Assert.Equal(0f, mesh.colors[4].a, 3);
            Assert.Equal(1f, mesh.colors[0].a, 3);
            Assert.Equal(1f, mesh.colors[1].a, 3);
            Assert.Same(builder.meshBuilderGenericParameters.material, go.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.True(go.GetComponent<MeshRenderer>().enabled);
        }
    }
}
