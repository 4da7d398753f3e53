/*
 * The test builds an atlas of two materials and a skeleton on a child object, then drives an FSM
 * on the parent between a Glow state and a Plain state. The dictionary is checked after each
 * event, and between the two events one entry is replaced by hand.
 */
using HutongGames.PlayMaker.Actions;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: the OverrideSpineMaterial PlayMaker action puts its material over every atlas material
    // of a skeleton in the target's children, and takes off again only the overrides that are still
    // its own.
    public class SpineOverrideActionTests
    {
        [Fact]
        public void FsmOverridesTheSkeletonsAtlasMaterialsAndRemovesOnlyItsOwn()
        {
            TestWorld.Reset();
            var body = new Material(Shader.Find("Spine/Skeleton")) { name = "body" };
            var face = new Material(Shader.Find("Spine/Skeleton")) { name = "face" };
            var glow = new Material(Shader.Find("Spine/Skeleton")) { name = "glow" };
            var frozen = new Material(Shader.Find("Spine/Skeleton")) { name = "frozen" };
            var atlas = ScriptableObject.CreateInstance<AtlasAsset>();
            atlas.materials = new[] { body, face };
            var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            data.atlasAssets = new[] { atlas };

            var enemy = new GameObject("enemy");
            var graphics = new GameObject("graphics");
            graphics.transform.SetParent(enemy.transform, false);
            // The graphics object is inactive while the data asset is assigned, so the
            // SkeletonAnimator starts with its data in place.
            graphics.SetActive(false);
            var skeleton = graphics.AddComponent<SkeletonAnimator>();
            skeleton.skeletonDataAsset = data;
            graphics.SetActive(true);

            var fsm = enemy.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            // Both actions target the enemy, not the graphics child that holds the skeleton.
            fsm.Fsm.AddState("Glow", Action(enemy, OverrideSpineMaterialType.Renderer, glow));
            fsm.Fsm.AddState("Plain", Action(enemy, OverrideSpineMaterialType.RemoveOverride, glow));
            fsm.Fsm.AddGlobalTransition("GLOW", "Glow");
            fsm.Fsm.AddGlobalTransition("PLAIN", "Plain");
            EngineHost.Step();

            fsm.SendEvent("GLOW");
            EngineHost.Step();
            Assert.Same(glow, skeleton.CustomMaterialOverride[body]);
            Assert.Same(glow, skeleton.CustomMaterialOverride[face]);
            // The skeleton must still be valid once the overrides are in place.
            Assert.True(skeleton.valid);

            // Another effect puts its own material on the face meanwhile.
            skeleton.CustomMaterialOverride[face] = frozen;
            // Plain removes only the entries whose value is still glow: body goes, and face keeps
            // frozen.
            fsm.SendEvent("PLAIN");
            EngineHost.Step();
            Assert.False(skeleton.CustomMaterialOverride.ContainsKey(body));
            Assert.Same(frozen, skeleton.CustomMaterialOverride[face]);
        }

        /// <summary>
        /// Both states use this builder with glow, which lets the remove action tell its own
        /// overrides apart from others.
        /// </summary>
        private static OverrideSpineMaterial Action(GameObject target, OverrideSpineMaterialType type, Material material)
        {
            return new OverrideSpineMaterial
            {
                target = new HutongGames.PlayMaker.FsmGameObject { Value = target },
                overrideMaterialType = new HutongGames.PlayMaker.FsmEnum { Value = type },
                material = material,
                // A renderer override names no slot (the editor saves an empty string).
                slotName = "",
            };
        }
    }
}
