using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: a Cloth2D grid falls under its force while its control points hold it, and its mesh
    // follows the simulated points.
    public class ClothTests
    {
        [Fact]
        public void ClothHangsFromItsControlPointsAndFollowsThem()
        {
            TestWorld.Reset();
            var go = new GameObject("cloth");
            go.SetActive(false);
            var cloth = go.AddComponent<Cloth2D.Cloth2D>();
            cloth.resolution = new Vector2(3f, 3f);
            cloth.iterationBeforeStart = 0;
            cloth.globalTransform = go.transform;
            // What the editor's OnValidate stores in the prefab.
            cloth.globalForce = new Vector2(0f, -0.01f);
            cloth.speedSpacingCurrent = 2f - cloth.speedSpacing;
            cloth.speedSpacingPrevious = 1f - cloth.speedSpacing;
            // The grid's points run from (1, 1) to (3, 3); the top corners are held.
            var left = Pin(go, new Vector3(1f, 3f, 0f));
            var right = Pin(go, new Vector3(3f, 3f, 0f));
            cloth.controlSelectPoints = new[] { left, right };
            cloth.controlPointsTrans = new[] { left, right };
            go.SetActive(true);

            EngineHost.Step(30);
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(9, mesh.vertexCount);
            // Vertex index = row * 3 + column; row 0 is the bottom (y = 1), row 2 the top.
            Assert.Equal(new Vector3(1f, 3f, 0f), mesh.vertices[6]);
            Assert.Equal(new Vector3(3f, 3f, 0f), mesh.vertices[8]);
            // The columns hang at their full length; the middle of the cloth sags between them.
            Assert.True(mesh.vertices[1].y < 0.9f, "bottom middle sagged: " + mesh.vertices[1]);
            Assert.True(mesh.vertices[7].y < 2.9f, "top middle sagged: " + mesh.vertices[7]);

            left.position = new Vector3(-2f, 3f, 0f);
            EngineHost.Step();
            Assert.Equal(new Vector3(-2f, 3f, 0f), mesh.vertices[6]);
            EngineHost.Step(30);
            Assert.True(mesh.vertices[7].x < 2f, "middle of the top row drawn left: " + mesh.vertices[7]);
        }

        private static Transform Pin(GameObject cloth, Vector3 at)
        {
            var t = new GameObject("pin").transform;
            t.SetParent(cloth.transform, false);
            t.localPosition = at;
            return t;
        }
    }
}
