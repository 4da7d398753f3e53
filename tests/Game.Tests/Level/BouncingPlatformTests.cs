/*
 * Drops a player from y 6 onto a bouncing platform on the ground. It records the highest point
 * reached after the player first falls below y 1, once with jump held and once without. The hero
 * prefab's jump list gets two added entries, BounceJump with force 150 and MaxBounceJump with 300.
 * The platform has a thin bounce trigger on top and a wider, taller input trigger over it, both
 * CollidingEnumerators masked to the Player layer. Each run writes its measured height to the test
 * output.
 */
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Level
{
    // Job 30: a player landing on a bouncing platform is thrown up by its bounce jump; holding jump
    // on the way down gives the higher max bounce.
    public class BouncingPlatformTests
    {
        readonly ITestOutputHelper output;
        public BouncingPlatformTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>
        /// FillSerialized fills the jump's serialized fields first, and the named fields set after
        /// it override those. Flat curves and a fixed 0.3 s duration make the two bounce jumps
        /// differ only in force.
        /// </summary>
        static JumpValues Jump(string name, float force)
        {
            JumpValues jump = new JumpValues();
            Players.PlayerBuilder.FillSerialized(jump, 1);
            jump.name = name;
            jump.jumpMinimumDuration = 0.3f;
            jump.jumpMaximumDuration = 0.3f;
            jump.jumpYForce = force;
            jump.jumpForceDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            jump.runForceXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            jump.wallJumpForceXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            return jump;
        }

        /// <summary>
        /// Adds a trigger child at the given local center and size, masked to the Player layer as
        /// the single bit at that layer's index.
        /// </summary>
        static CollidingEnumerator Trigger(GameObject platform, string name, Vector2 center, Vector2 size)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(platform.transform, false);
            go.transform.localPosition = center;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = size;
            CollidingEnumerator enumerator = go.AddComponent<CollidingEnumerator>();
            Players.PlayerBuilder.FillSerialized(enumerator, 0);
            enumerator.mask = 1 << LayerMask.NameToLayer("Player");
            return enumerator;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LandingPlayerIsBouncedUpHigherWhenHoldingJump(bool holdJump)
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            PlayerControllerCustom prefab = hero.GetComponent<PlayerControllerCustom>();
            JumpValues[] jumps = prefab.jumpValues;
            // The first three jumps are kept, so BounceJump is at index 3 and MaxBounceJump at
            // index 4.
            prefab.jumpValues = new JumpValues[] { jumps[0], jumps[1], jumps[2], Jump("BounceJump", 150f), Jump("MaxBounceJump", 300f) };
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);

            // The platform on the ground: a bounce trigger on its top, a wider input trigger above.
            GameObject platformGo = new GameObject("BouncingPlatform");
            // The platform stays inactive until both triggers are assigned, so it starts with
            // them.
            platformGo.SetActive(false);
            BouncingPlatform platform = platformGo.AddComponent<BouncingPlatform>();
            Players.PlayerBuilder.FillSerialized(platform, 0);
            // The bounce box spans x -1.5 to 1.5 and y 0 to 0.5, just above the ground.
            platform.bounceTrigger = Trigger(platformGo, "Bounce", new Vector2(0f, 0.25f), new Vector2(3f, 0.5f));
            // The input box spans x -3 to 3 and y 0 to 4, so the falling player enters it well
            // before it touches the bounce box.
            platform.checkForInputTrigger = Trigger(platformGo, "Input", new Vector2(0f, 2f), new Vector2(6f, 4f));
            platformGo.SetActive(true);

            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(0f, 6f));
            if (holdJump)
            {
                // Jump is pressed before the first step, so it is held for the whole fall through
                // the input box.
                ReInput.HostPress(0, "Jump");
            }
            float highest = 0f;
            bool landed = false;
            // 150 steps. Heights only count once the player has been below y 1, so the start at y
            // 6 is never taken as the peak.
            for (int frame = 0; frame < 150; frame++)
            {
                EngineHost.Step();
                float y = player.transform.position.y;
                if (y < 1f)
                {
                    landed = true;
                }
                if (landed && y > highest)
                {
                    highest = y;
                }
            }
            // Released in both cases, so no held button stays set after this run.
            ReInput.HostRelease(0, "Jump");
            output.WriteLine("hold " + holdJump + " highest after landing " + highest);
            Assert.True(landed);
            if (holdJump)
            {
                // The max bounce uses twice the normal force, so the player rises past y 8.
                Assert.True(highest > 8f);               // the max bounce (twice the force)
            }
            else
            {
                // The normal bounce lifts the player between 2.5 and 7. Without it the player
                // stays near the ground.
                Assert.InRange(highest, 2.5f, 7f);       // the normal bounce; without it the player stays down
            }
        }
    }
}
