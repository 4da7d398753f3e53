/*
 * Tests of character effects, built with the FxSetup and Scene helpers, plus two unrelated FX
 * components. Each FxSetup test adds a table entry for a prefab, prewarms, creates a character
 * whose "Hit" event names that effect, and spawns through FxSpawner.SpawnFx; then it checks the
 * effect's position, its scale and its release after engine time passes. The last two tests run
 * FollowWall with no target, and MotionBlur's bone sampling on a scaled body with a hand-built
 * skeleton.
 */
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: a character's FX event spawns its effect through its FXEmitter and the character-FX
    // table; the effect sits on the character, follows it, and goes back to the pool when its
    // particles are over.
    public class CharacterFxTests
    {
        [Fact]
        public void CharacterEffectFollowsItsCharacterAndIsReleasedWhenOver()
        {
            TestWorld.Reset();
            using (var fx = new FxSetup())
            {
                GameObject prefab = fx.Prefab(0.5f);
                var characterFx = Scene.AddCharacterFx(prefab);
                characterFx.follow = true;
                characterFx.offset = new Vector3(0f, 1f, 0f);
                // Prewarm runs after the table entry is configured and before the character exists
                // and the effect is spawned.
                fx.Prewarm();
                var controller = Scene.CharacterWithFx(new Vector3(5f, 2f, 0f), "Hit", fx.Name);

                GameObject spawned = FxSpawner.SpawnFx("Hit", controller);
                Assert.NotNull(spawned);
                Assert.Equal("hero_Hit", spawned.name);
                Assert.True(spawned.GetComponent<CharacterFX>().isActive);
                // The character stands at (5, 2, 0) and the offset is (0, 1, 0), so the effect
                // appears at (5, 3, 0).
                Assert.Equal(new Vector3(5f, 3f, 0f), spawned.transform.position);

                controller.transform.position = new Vector3(8f, 2f, 0f);
                // After the character moves to x = 8, two steps let the follow update; the offset
                // still holds, giving (8, 3, 0).
                EngineHost.Step(2);
                Assert.Equal(new Vector3(8f, 3f, 0f), spawned.transform.position);

                EngineHost.StepSeconds(1f);
                // One second later the effect is both inactive and flagged inactive, that is,
                // handed back.
                Assert.False(spawned.activeSelf);
                Assert.False(spawned.GetComponent<CharacterFX>().isActive);
            }
        }

        [Fact]
        public void EffectActivatedWhileInactiveKeepsItsScaleWhenDeactivated()
        {
            TestWorld.Reset();
            using (var fx = new FxSetup())
            {
                GameObject prefab = fx.Prefab(0.5f);
                // A scale of 2 for the default character type gives the spawned copy a local scale
                // of (2, 2, 2), and its release puts it back to (1, 1, 1).
                Scene.AddCharacterFx(prefab).scales[CharacterFXManager.defaultCharacterType] = 2f;
                fx.Prewarm();
                var controller = Scene.CharacterWithFx(Vector3.zero, "Hit", fx.Name);

                GameObject spawned = FxSpawner.SpawnFx("Hit", controller);
                Assert.Equal(new Vector3(2f, 2f, 2f), spawned.transform.localScale);
                EngineHost.StepSeconds(1f);
                Assert.False(spawned.activeSelf);
                Assert.Equal(Vector3.one, spawned.transform.localScale);

                CharacterFX characterFx = spawned.GetComponent<CharacterFX>();
                // Activate is called on the released, inactive object; the test expects the
                // following Deactivate to leave the scale at one, not at a stored value.
                characterFx.Activate(controller);
                characterFx.Deactivate();
                Assert.Equal(Vector3.one, spawned.transform.localScale);
            }
        }

        // A wall follower let go of (its character set to none) turns itself off.
        [Fact]
        public void WallFollowerLetGoOfItsCharacterTurnsItselfOff()
        {
            TestWorld.Reset();
            FollowWall follow = new GameObject("fx").AddComponent<FollowWall>();
            follow.toFollow = null;
            // 0.1 s of steps gives the component's update a chance to run with no target.
            EngineHost.StepSeconds(0.1f);
            Assert.False(follow.enabled);
        }

        // A scaled character's blur strip sits on its bones: the scale is applied once, on the way
        // to world space.
        [Fact]
        public void MotionBlurStripOfAScaledCharacterSitsOnItsBones()
        {
            TestWorld.Reset();
            var data = new Spine.SkeletonData();
            data.AddBone("root");
            data.AddBone("hand", "root", 1f, 0f);
            var skeleton = new Spine.Skeleton(data);
            var body = new GameObject("body");
            body.transform.position = new Vector3(10f, 0f, 0f);
            body.transform.localScale = new Vector3(2f, 2f, 1f);
            var blur = body.AddComponent<MotionBlur>();
            var chain = new BoneChain { boneNames = new[] { "root", "hand" }, witdh = 0.5f };
            chain.spineBone = new[] { skeleton.FindBone("root"), skeleton.FindBone("hand") };
            // The sample arrays are sized by hand: two bones with four points each, plus one last
            // position per bone, because the method writes into them and does not create them.
            chain.bonePositions = new Vector2[2, 4];
            chain.lastSpineBonePos = new Vector2[2];
            blur.boneChainsToBlur = new[] { chain };

            // This is called directly, with no engine step, so only the current bone pose is
            // sampled.
            blur.UpdateBonesPositionsAtCurrentFrameExtrapolate();

            // The hand is 1 unit along x from the root; with the body at x = 10 and a scale of 2
            // it lies at 10 + 2 × 1 = 12, while applying the scale twice would give 14.
            Assert.Equal(new Vector2(12f, 0f), chain.bonePositions[1, 1]);
            Assert.Equal(new Vector2(12f, 1f), chain.bonePositions[1, 2]);
        }
    }
}
