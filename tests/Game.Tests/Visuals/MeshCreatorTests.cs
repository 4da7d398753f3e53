using System.Collections.Generic;
using System.Linq;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: the mesh builder's creators build from their curves. A smooth-mesh creator fills its
    // closed polyline with triangles, fades a feather band in from its edge and gives it a collider
    // of the same outline; a snake frieze lays a strip along its open line with an edge to walk on; a
    // Frieze builds its ground's border mesh along its closed line when it starts, and its collider.
    public class MeshCreatorTests
    {
        [Fact]
        public void SmoothMeshFillsItsOutlineWithAFeatherAndACollider()
        {
            TestWorld.Reset();
            var go = new GameObject("rock");
            go.SetActive(false);
            var smooth = go.AddComponent<MeshCreator_ProceduralSmoothMesh>();
            var line = go.GetComponent<PolyLine2D>();
            line.points = new List<Polyline2DPoint>();
            foreach (var p in new[] { new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, 2f), new Vector2(0f, 2f) })
            {
                line.points.Add(new Polyline2DPoint { localPosition = p });
            }
            smooth.polyline2D = line;
            smooth.featherOffset = 1f;
            smooth.isCollider = true;
            var builder = go.GetComponent<MeshBuilderV3>();
            builder.myMeshRenderer = go.GetComponent<MeshRenderer>();
            builder.meshBuilderGenericParameters.material = new Material(Shader.Find("Sprites/Default"));
            go.SetActive(true);

            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.NotNull(mesh);
            // Four outline points and four feather points, two triangles inside and eight in the band.
            Assert.Equal(8, mesh.vertexCount);
            Assert.Equal(30, mesh.triangles.Length);
            Assert.Equal(new Vector3(0f, 0f, 0f), mesh.vertices[0]);
            Assert.Equal(1f, mesh.colors[0].a, 3);
            Assert.Equal(0f, mesh.colors[4].a, 3);
            // A positive feather fades inwards: one unit along each corner's bisector.
            Assert.Equal(0.707f, mesh.vertices[4].x, 3);
            Assert.Equal(0.707f, mesh.vertices[4].y, 3);
            Assert.Equal(1.293f, mesh.vertices[6].x, 3);
            Assert.Equal(2f, mesh.bounds.size.x, 3);
            Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, 2f), new Vector2(0f, 2f) },
                go.GetComponent<PolygonCollider2D>().points);
        }

        [Fact]
        public void SnakeFriezeLaysAStripAlongItsOpenLine()
        {
            TestWorld.Reset();
            var go = new GameObject("vine");
            go.SetActive(false);
            var snake = go.AddComponent<MeshCreator_SnakeFreize>();
            var line = go.AddComponent<PolyLine2D>();
            line.points = new List<Polyline2DPoint>();
            for (int i = 0; i < 5; i++)
            {
                line.points.Add(new Polyline2DPoint { localPosition = new Vector2(i * 2f, 0f) });
            }
            snake.polyline2D = line;
            snake.width = 1f;
            snake.colliderSize = 0.5f;
            var builder = go.GetComponent<MeshBuilderV3>();
            builder.myMeshRenderer = go.GetComponent<MeshRenderer>();
            builder.meshBuilderGenericParameters.material = new Material(Shader.Find("Sprites/Default"));
            go.SetActive(true);

            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.NotNull(mesh);
            // The end points only steer the line: three rows of three (one each side and the
            // middle), one width out from the line, the ends handled by the neighbours.
            Assert.Equal(9, mesh.vertexCount);
            Assert.True(mesh.vertices[0] == new Vector3(2f, -1f, 0f), "first: " + mesh.vertices[0]);
            Assert.True(mesh.vertices[8] == new Vector3(6f, 1f, 0f), "last: " + mesh.vertices[8]);
            Assert.Equal(24, mesh.triangles.Length);
            // Its walkable edge runs half its width up along the top.
            Vector2[] edge = go.GetComponent<EdgeCollider2D>().points;
            Assert.Equal(3, edge.Length);
            Assert.True(edge[0] == new Vector2(2f, 0.5f) && edge[2] == new Vector2(6f, 0.5f), "edge: " + string.Join(";", edge));
        }

        [Fact]
        public void FriezeBuildsItsBorderMeshAndColliderFromItsOutline()
        {
            TestWorld.Reset();
            var go = new GameObject("ground");
            go.SetActive(false);
            var frieze = go.AddComponent<Frieze>();
            var line = go.GetComponent<PolyLine2D>();
            line.points = new List<Polyline2DPoint>();
            Vector2[] outline = { new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(10f, 10f), new Vector2(0f, 10f) };
            foreach (Vector2 p in outline)
            {
                line.points.Add(new Polyline2DPoint { localPosition = p });
            }
            frieze.enableFrieze = true;
            frieze.friezeMaterial = new Material(Shader.Find("Sprites/Default"));
            frieze.enableCollider = true;
            frieze.enableCliffTrigger = false;
            go.SetActive(true);
            EngineHost.Step();

            Transform ground = go.transform.Find("continuousGround");
            Assert.NotNull(ground);
            Mesh mesh = ground.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(mesh.vertexCount > 0);
            Assert.True(mesh.triangles.Length > 0);
            Assert.Same(frieze.friezeMaterial, ground.GetComponent<MeshRenderer>().sharedMaterial);
            // The border band straddles the outline all round.
            Assert.Equal(new Vector3(5f, 5f, 0f), mesh.bounds.center);
            Assert.True(mesh.bounds.min.x < 0f && mesh.bounds.max.x > 10f, "band: " + mesh.bounds);
            Assert.Equal(outline, go.GetComponent<PolygonCollider2D>().points);
            Assert.NotNull(go.GetComponent<GroundFXInfo>());
            // 40 units of outline at the default stretch span less than one repeat, which is
            // stretched to exactly one rather than collapsed to nothing.
            Assert.Equal(1f, mesh.uv.Max(uv => Mathf.Abs(uv.x)), 3);
        }

        [Fact]
        public void CurveFriezeOfOrdinaryLengthStillRunsItsTextureAlongTheStrip()
        {
            var param = new BGCurveToBoxCollider.ContinousMesh_Param
            {
                vertexColor = Color.white, size = new Vector2(4f, 4f), profile = new AnimationCurve(),
                profileStep = 3, groundCenter = 0.5f, backFriezeStrech = 1f, vRatio = 0.02f
            };
            var fill = new[] { new List<Vector3>(), new List<Vector3>(), new List<Vector3>() };
            var cd = new BGCurveToBoxCollider.ContinousFriezeData
            {
                pointV2 = new List<Vector2>(), pointDistances = new List<float>(), pointColors = new List<Color>(),
                pointOrientations = new List<BGCurveToBoxCollider.eFriezeOrientation>(),
                sizeAdjustements = new List<float>(), angleNormals = new List<Vector2>(), isBroken = new List<bool>()
            };
            Mesh mesh = BGCurveToBoxCollider.BuildContinousMesh(new[] { new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(20f, 0f) }, param, ref fill, ref cd);

            // The default stretch spans far less than one repeat over 20 units, which is stretched
            // to exactly one rather than collapsed to nothing.
            Assert.Equal(1f, mesh.uv.Max(uv => uv.x), 3);
        }

        [Fact]
        public void FriezePropsKeepClearOfTheCornersOfTheirRun()
        {
            TestWorld.Reset();
            var go = new GameObject("ground");
            go.SetActive(false);
            var frieze = go.AddComponent<Frieze>();
            var line = go.GetComponent<PolyLine2D>();
            line.points = new List<Polyline2DPoint>();
            // A flat top of six 10-unit steps, then down, back along the bottom and up.
            for (int x = 0; x <= 60; x += 10)
            {
                line.points.Add(new Polyline2DPoint { localPosition = new Vector2(x, 10f) });
            }
            line.points.Add(new Polyline2DPoint { localPosition = new Vector2(60f, 0f) });
            line.points.Add(new Polyline2DPoint { localPosition = new Vector2(0f, 0f) });
            GameObject grass = EngineHost.CreatePrefab("grass");
            var prop = grass.AddComponent<PopulatedObject>();
            prop.position = new Vector3(0.25f, 0f, 0f);
            prop.scale = Vector3.one;
            prop.scaleRandomizer = new MinMaxRange();
            prop.spreadDensity = new MinMaxRange();
            prop.meshbuilders = new MeshBuilderV3[0];
            prop.spriteRenderers = new SpriteRenderer[0];
            frieze.horizontalPopulate = new GameObject("grass set").AddComponent<FriezeSubPrefab>();
            frieze.horizontalPopulate.populatedObjects = new[] { prop };
            frieze.enableSubPrefabs = true;
            frieze.strechFrieze = 150f;
            frieze.isDrawCallKiller = false;
            frieze.enableCliffTrigger = false;
            go.SetActive(true);
            EngineHost.Step();

            // Props skip the segments next to each corner: on the top only 20..40 gets them.
            Transform props = go.transform.Find("populatedObjects");
            Assert.True(props.childCount > 0);
            foreach (Transform placed in props)
            {
                Assert.InRange(placed.position.x, 20f, 40f);
            }
        }
    }
}
