using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: a ClothVerlet banner hangs from the line between its two attach points: its first
    // column follows them and the rest falls under its force, its links keeping their length.
    public class ClothVerletTests
    {
        // A 3 by 2 banner of one-unit links under a downward force, still inactive, with its two
        // attach points at the origin.
        private static ClothVerlet Banner(Vector3 position)
        {
            var go = new GameObject("banner");
            go.SetActive(false);
            go.transform.position = position;
            var cloth = go.AddComponent<ClothVerlet>();
            cloth.resolutionX = 3;
            cloth.resolutionY = 2;
            cloth.segmentLength = 1f;
            cloth.massGradiant = AnimationCurve.Constant(0f, 1f, 0.9f);
            cloth.globalForce = new Vector3(0f, -10f, 0f);
            cloth.speedLimit = 5f;
            cloth.attachedA = new GameObject("A").transform;
            cloth.attachedB = new GameObject("B").transform;
            return cloth;
        }

        [Fact]
        public void BannerHangsFromItsAttachPointsAndFollowsThem()
        {
            TestWorld.Reset();
            ClothVerlet cloth = Banner(Vector3.zero);
            GameObject go = cloth.gameObject;
            // One link apart, as the rows are.
            cloth.attachedB.position = new Vector3(1f, 0f, 0f);
            go.SetActive(true);

            EngineHost.StepSeconds(3f);
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(6, mesh.vertexCount);
            // Row by row: row 0 hangs from A, row 1 from B; the mesh sits 0.25 in front.
            Vector3 front = new Vector3(0f, 0f, 0.25f);
            Assert.Equal(front, mesh.vertices[0]);
            Assert.Equal(new Vector3(1f, 0f, 0f) + front, mesh.vertices[3]);
            // Each row's free end hangs straight down two links below its attach point.
            Assert.InRange(mesh.vertices[2].y, -2.1f, -1.8f);
            Assert.InRange(mesh.vertices[2].x, -0.2f, 0.2f);
            Assert.InRange(mesh.vertices[5].y, -2.1f, -1.8f);
            Assert.InRange(mesh.vertices[5].x, 0.8f, 1.2f);

            cloth.attachedA.position = new Vector3(-1f, 0f, 0f);
            EngineHost.Step();
            Assert.Equal(new Vector3(-1f, 0f, 0f) + front, mesh.vertices[0]);
            Assert.Equal(new Vector3(1f, 0f, 0f) + front, mesh.vertices[3]);
        }

        [Fact]
        public void BannerAtADepthPastItsSpeedLimitStillHangs()
        {
            TestWorld.Reset();
            ClothVerlet cloth = Banner(new Vector3(0f, 0f, 10f));
            GameObject go = cloth.gameObject;
            // The first frame gathers the cloth on A (10 from the origin); it then falls again.
            cloth.attachedA.position = new Vector3(0f, 0f, 10f);
            cloth.attachedB.position = new Vector3(1f, 0f, 10f);
            go.SetActive(true);

            EngineHost.StepSeconds(3f);
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(mesh.vertices[2].y < -1f);
            Assert.True(mesh.vertices[5].y < -1f);
        }
    }
}
