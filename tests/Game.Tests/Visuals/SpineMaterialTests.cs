/*
 * The test builds a skeleton whose renderer uses the original material. It sets a
 * SpineOverrideMaterial of Renderer type, runs one frame, and then checks both the skeleton's
 * override dictionary and the material the renderer shows.
 */
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: SpineOverrideMaterial swaps a skeleton's material for its own everywhere the original
    // is used.
    public class SpineMaterialTests
    {
        [Fact]
        public void RendererOverrideReplacesTheOriginalMaterial()
        {
            TestWorld.Reset();
            var original = new Material(Shader.Find("Spine/Skeleton")) { name = "body" };
            var glowing = new Material(Shader.Find("Spine/Skeleton")) { name = "glowing body" };
            var go = new GameObject("ghost");
            var skeleton = go.AddComponent<SkeletonAnimator>();
            var rend = go.AddComponent<MeshRenderer>();
            rend.sharedMaterial = original;
            var swap = go.AddComponent<SpineOverrideMaterial>();
            swap.overrideMaterialType = SpineOverrideMaterial.OverrideMaterialType.Renderer;
            swap.skeletonAnimator = skeleton;
            swap.originalMaterial = original;
            swap.material = glowing;
            swap.meshRend = rend;

            // One frame lets the override component run before the checks.
            EngineHost.Step();

            Assert.Same(glowing, skeleton.CustomMaterialOverride[original]);
            // Unity adds " (Instance)" to the name of a copied material, so removing it accepts
            // either the shared asset or a copy of it.
            Assert.Equal("glowing body", rend.sharedMaterial.name.Replace(" (Instance)", ""));
        }
    }
}
