using System.Collections.Generic;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 19: a bot hero (PlayerIA) driven to the human player along the map's AI graph.
    public class BotTests
    {
        [Theory]
        [InlineData(0f)]
        [InlineData(40f)]
        public void BotHeroComesToTheHumanPlayerAndStopsWithinItsReach(float botStart)
        {
            TestWorld.Reset();
            GameObject human = PlayerBuilder.PlayerPrefab(0);
            GameObject bot = PlayerBuilder.PlayerPrefab(1);
            bot.GetComponent<OnSpawnPlayer>().forceAI_Adventure = true;
            PlayerBuilder.Level(human, bot);
            PlayerBuilder.Ground(0f);
            // The map's AI graph: a walkable line of points along the ground.
            GameObject graphGo = new GameObject("IAGraph");
            graphGo.SetActive(false);
            graphGo.tag = "IAGraph";
            Graph2D graph = graphGo.AddComponent<Graph2D>();
            graph.points = new List<Graph2DPoint>();
            for (int i = 0; i < 10; i++)
            {
                Graph2DPoint point = new Graph2DPoint { localPosition = new Vector2(i * 5f, 0f), connections = new List<int>() };
                if (i > 0) point.connections.Add(i - 1);
                if (i < 9) point.connections.Add(i + 1);
                graph.points.Add(point);
            }
            graphGo.SetActive(true);
            PlayerControllerCustom pc = PlayerBuilder.Player(human, new Vector2(20f, 0.05f));
            EngineHost.Step(2);
            PlayerControllerCustom ai = PlayerBuilder.Player(bot, new Vector2(botStart, 0.05f));
            EngineHost.Step(2);
            Assert.True(ai.GetIsPlayerIA());
            Assert.Equal(PlayerIA.IAType.Fight, ai.playerAI.type);

            // No pad drives it: its AI writes the inputs, which the movement state reads. It runs to
            // the human, then stays within its attack reach on its own side.
            float side = Mathf.Sign(botStart - pc.transform.position.x);
            for (int i = 0; i < 2; i++)
            {
                EngineHost.StepSeconds(2f);
                float gap = (ai.transform.position.x - pc.transform.position.x) * side;
                Assert.True(gap > 0f && gap <= ai.playerAI.distanceHit, "bot at " + ai.transform.position + ", player at " + pc.transform.position);
            }
            Assert.True(ai.GetIsGrounded());
        }

        // Editing the graph: a point it can't spare stays, and so do the links to it.
        [Fact]
        public void GraphKeepsItsLinksWhenAPointAtTheMinimumIsKept()
        {
            TestWorld.Reset();
            Graph2D graph = Line(2);
            graph.RemovePoint(1);

            Assert.Equal(2, graph.points.Count);
            Assert.Equal(new[] { 1 }, graph.points[0].connections);
        }

        [Fact]
        public void GraphRemovesTheSelectedPointsGivenLowestFirst()
        {
            TestWorld.Reset();
            Graph2D graph = Line(4);
            graph.RemovePoints(new List<int> { 1, 2 });

            Assert.Equal(new[] { 0f, 15f }, graph.points.ConvertAll(p => p.localPosition.x));
        }

        // A point added while playing has no cached distances: a bot there goes straight to its target.
        [Fact]
        public void PointAddedWhilePlayingSendsTheBotStraightToItsTarget()
        {
            TestWorld.Reset();
            Graph2D graph = Line(3);
            graph.AddPoint(new Vector3(15f, 0f, 0f));
            graph.AddConnection(2, 3);

            Assert.Same(graph.points[0], graph.GetNextPoint(graph.points[3], graph.points[0], new Vector2(15f, 0f)));
        }

        // A line of points 5 apart along the ground, each linked to its neighbours.
        private static Graph2D Line(int count)
        {
            GameObject graphGo = new GameObject("IAGraph");
            graphGo.SetActive(false);
            Graph2D graph = graphGo.AddComponent<Graph2D>();
            graph.points = new List<Graph2DPoint>();
            for (int i = 0; i < count; i++)
            {
                graph.points.Add(new Graph2DPoint { localPosition = new Vector2(i * 5f, 0f), connections = new List<int>() });
                if (i > 0) graph.AddConnection(i - 1, i);
            }
            graphGo.SetActive(true);
            return graph;
        }
    }
}
