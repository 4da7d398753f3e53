using Magic.Visual;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: AnimateColor cycles the colour of its object's IColor (here the mesh builder the
    // animator requires) through its gradient, scaled by its amplitude. A BoneFollower keeps its
    // object on a bone of its animator's skeleton.
    public class AnimatorTests
    {
        [Fact]
        public void AnimateColorCyclesItsTargetThroughTheGradient()
        {
            TestWorld.Reset();
            Scene.Camera(Vector3.zero);
            var go = new GameObject("glow");
            go.SetActive(false);
            var animate = go.AddComponent<AnimateColor>();
            var builder = go.GetComponent<MeshBuilderV3>();
            builder.myMeshRenderer = go.GetComponent<MeshRenderer>();
            animate.gradient = new Gradient();
            animate.gradient.SetKeys(
                new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            animate.amplitude = 0.5f;
            animate.speed = 0.5f;
            go.SetActive(true);

            EngineHost.Step(3);
            Color before = builder.myColor;
            EngineHost.StepSeconds(0.2f);
            Color after = builder.myColor;

            Assert.Equal(0.5f, after.a, 3);
            Assert.Equal(after.r, after.g, 3);
            Assert.InRange(after.r, 0f, 0.5f);
            // Half a cycle a second: 0.2 s moves the grey by 0.1 of the gradient, halved by the
            // amplitude (or wraps round to the start).
            float step = after.r - before.r;
            Assert.True(Mathf.Abs(step - 0.05f) < 0.01f || step < -0.4f, "step " + step);
        }

        [Fact]
        public void BoneFollowerFollowsItsBoneOnTheOldAnimationSystem()
        {
            TestWorld.Reset();
            GlobalParam.LoadAll();
            var body = new GameObject("body");
            body.SetActive(false);
            body.transform.position = new Vector3(5f, 2f, 0f);
            body.AddComponent<SkeletonAnimator>().skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            var fx = new GameObject("fx");
            var follower = fx.AddComponent<BoneFollower>();
            follower.CustomAnimator = body.AddComponent<CustomAnimator>();
            follower.boneName = "root";

            EngineHost.Step();

            // The root bone sits at the skeleton's origin.
            Assert.Equal(new Vector3(5f, 2f, 0f), fx.transform.position);
        }
    }
}
