/*
 * Covers two kinds of wind. A Wind trigger zone pushes a gravity-free barrel only while the zone's
 * effectOnWindPushable flag is on, and only while the barrel is inside; the test checks Pushed and
 * the barrel's velocity. A WindZone2D with no blend ring is checked through GetForce at one point.
 */
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: a wind zone pushes the pushable objects inside it along its direction, and only while
    // they are inside.
    public class WindTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WindPushesABarrelOnlyInsideItsZoneAndOnlyWhenItPushesObjects(bool effectOnObjects)
        {
            TestWorld.Reset();
            LevelScene.Managers();
            GameObject windGo = new GameObject("Wind");
            // Kept inactive while its collider and Wind fields are set.
            windGo.SetActive(false);
            windGo.transform.position = new Vector3(5f, 0f, 0f);
            BoxCollider2D zone = windGo.AddComponent<BoxCollider2D>();
            zone.isTrigger = true;
            zone.size = new Vector2(6f, 4f);                     // x 2 .. 8
            Wind wind = windGo.AddComponent<Wind>();
            wind.direction = Vector2.right;
            wind.force = 10f;
            wind.effectOnWindPushable = effectOnObjects;
            windGo.SetActive(true);

            GameObject barrel = new GameObject("Barrel");
            // The barrel starts at x 3, inside the zone's x 2 to 8 range.
            barrel.transform.position = new Vector3(3f, 0f, 0f);
            Rigidbody2D rb = barrel.AddComponent<Rigidbody2D>();
            // With no gravity, only the wind changes the barrel's velocity.
            rb.gravityScale = 0f;
            barrel.AddComponent<CircleCollider2D>().radius = 0.4f;
            WindPushable pushable = barrel.AddComponent<WindPushable>();

            EngineHost.StepSeconds(0.5f);
            // With the flag off, the barrel is neither marked pushed nor moved, so its x velocity
            // stays exactly 0.
            if (!effectOnObjects)
            {
                Assert.False(pushable.Pushed);
                Assert.Equal(0f, rb.velocity.x);
                return;
            }
            Assert.True(pushable.Pushed);
            Assert.True(rb.velocity.x > 2f);

            EngineHost.StepSeconds(2f);                          // blown out of the zone
            // The zone's edge is x 8 and the radius is 0.4, so x beyond 8.5 puts the whole circle
            // outside.
            Assert.True(barrel.transform.position.x > 8.5f);
            Assert.False(pushable.Pushed);
            float outside = rb.velocity.x;
            EngineHost.StepSeconds(0.3f);
            // The range allows a small loss of up to 0.5 but no gain beyond 0.01, so the wind no
            // longer adds speed once the barrel is out.
            Assert.InRange(rb.velocity.x, outside - 0.5f, outside + 0.01f);   // no more push
        }

        [Fact]
        public void WindZoneWithoutABlendRingPushesFullyInsideItsRadius()
        {
            TestWorld.Reset();
            LevelScene.Managers();
            Magic.Visual.WindZone2D wind = new GameObject("Wind").AddComponent<Magic.Visual.WindZone2D>();
            wind.isOmni = false;
            wind.main = 5f;
            wind.blend = 0f;
            EngineHost.Step(2);

            // A point one unit from the centre lies inside the main radius of 5. With blend at 0
            // there is no falloff ring, so this value is the zone's full force.
            Assert.Equal(new Vector2(0f, 20f), wind.GetForce(new Vector2(1f, 0f)));
        }
    }
}
