/*
 * Most tests place a camera at the origin whose view reaches about 8.9 units to each side. They
 * move an animated object between x = 100, out of view, and the origin, then compare its rotation,
 * position or switched parts across frames. An unchanged value shows the animation was stopped,
 * and a changed one shows it ran. The sphere test uses ArtRig's camera instead and moves the
 * camera rather than the object.
 */
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 35: an UpdateOnVisible animator only runs while one of its renderers is seen by a camera.
    public class UpdateOnVisibleTests
    {
        [Fact]
        public void AnimatorStopsOffCameraAndStartsAgainInView()
        {
            TestWorld.Reset();
            Scene.Camera(Vector3.zero);
            var go = new GameObject("flag");
            // The object stays inactive until its curve and amplitude are set, so the animator
            // starts with them.
            go.SetActive(false);
            go.transform.position = new Vector3(100f, 0f, 0f);
            go.AddComponent<SpriteRenderer>();
            var rotate = go.AddComponent<AnimateRotate>();
            // A linear curve from 0 to 1, scaled by 90, turns z steadily for as long as the
            // animator runs.
            rotate.z = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            rotate.amplitude = 90f;
            go.SetActive(true);

            EngineHost.Step(10);
            // After ten frames out of view, the angle is still 0.
            Assert.Equal(0f, go.transform.eulerAngles.z, 3);

            go.transform.position = Vector3.zero;
            EngineHost.Step(10);
            float turned = go.transform.eulerAngles.z;
            Assert.NotEqual(0f, turned, 3);

            go.transform.position = new Vector3(100f, 0f, 0f);
            // Two frames let the change in visibility take effect before the frozen angle is read.
            EngineHost.Step(2);
            float frozen = go.transform.eulerAngles.z;
            EngineHost.Step(10);
            Assert.Equal(frozen, go.transform.eulerAngles.z, 3);

            go.transform.position = Vector3.zero;
            EngineHost.Step(10);
            Assert.NotEqual(frozen, go.transform.eulerAngles.z, 3);
        }
    
        /// <summary>
        /// The case that switches the parent checks that deactivating the object through its
        /// hierarchy also lets the animator resume.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnimatorRunsAgainAfterItsObjectOrItsParentIsSwitchedOffAndOn(bool parent)
        {
            TestWorld.Reset();
            Scene.Camera(Vector3.zero);
            var root = new GameObject("root");
            var go = new GameObject("flag");
            go.transform.SetParent(root.transform, false);
            go.SetActive(false);
            go.AddComponent<SpriteRenderer>();
            var rotate = go.AddComponent<AnimateRotate>();
            rotate.z = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            rotate.amplitude = 90f;
            go.SetActive(true);
            EngineHost.Step(5);

            GameObject switched = parent ? root : go;
            switched.SetActive(false);
            EngineHost.Step(5);
            switched.SetActive(true);
            // Two frames after switching back on, the angle is read; the next ten frames must then
            // change it.
            EngineHost.Step(2);
            float before = go.transform.eulerAngles.z;
            EngineHost.Step(10);
            Assert.NotEqual(before, go.transform.eulerAngles.z, 3);
        }
    
        [Fact]
        public void AnimatorCulledByItsSphereRunsWhenTheCameraReachesIt()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Start();
            var go = new GameObject("bush");
            go.SetActive(false);
            go.transform.position = new Vector3(100f, 0f, 0f);
            var move = go.AddComponent<AnimateMove>();
            // The bush has no renderer, so with getAllRenderer off its visibility comes from a
            // sphere of radius 2 around it.
            move.getAllRenderer = false;
            move.cullingRadius = 2f;
            // The x curve rises one unit per second, and y stays at 0.
            move.x = AnimationCurve.Linear(0f, 0f, 100f, 100f);
            move.y = AnimationCurve.Constant(0f, 1f, 0f);
            go.SetActive(true);

            EngineHost.Step(5);
            // Out of view, x keeps the position it was placed at.
            Assert.Equal(100f, go.transform.position.x, 3);

            rig.MoveCamera(new Vector3(100f, 0f, 0f));
            EngineHost.Step(5);
            float x = go.transform.position.x;
            Assert.True(x > 100f, "moved: " + x);

            rig.MoveCamera(Vector3.zero);
            // The position is read right after the camera moves away, and the following five
            // frames must not change it.
            float stopped = go.transform.position.x;
            EngineHost.Step(5);
            Assert.Equal(stopped, go.transform.position.x, 3);
        }
    
        [Fact]
        public void ListedPartsAreSwitchedOffOffCameraAndOnInView()
        {
            TestWorld.Reset();
            Scene.Camera(Vector3.zero);
            var go = new GameObject("lantern");
            go.SetActive(false);
            go.transform.position = new Vector3(100f, 0f, 0f);
            go.AddComponent<SpriteRenderer>();
            var light = new GameObject("light");
            light.transform.SetParent(go.transform, false);
            var animator = go.AddComponent<Animator>();
            var parts = go.AddComponent<UpdateOnVisibleComponents>();
            // The lists as a saved scene holds them.
            parts.components = new System.Collections.Generic.List<Behaviour>();
            parts.particuleSystems = new System.Collections.Generic.List<ParticleSystem>();
            // Only the animator and the light object are listed; every other list is empty.
            parts.animators = new System.Collections.Generic.List<Animator> { animator };
            parts.renderers = new System.Collections.Generic.List<Renderer>();
            parts.disableStateAtStart = new System.Collections.Generic.List<Object>();
            parts.gameObjects = new System.Collections.Generic.List<GameObject> { light };
            parts.rigidbodies = new System.Collections.Generic.List<Rigidbody2D>();
            go.SetActive(true);

            EngineHost.Step(3);
            // Out of view, the listed Animator is disabled and the listed object is deactivated;
            // both come back when the lantern enters the view.
            Assert.False(animator.enabled);
            Assert.False(light.activeSelf);

            go.transform.position = Vector3.zero;
            EngineHost.Step(2);
            Assert.True(animator.enabled);
            Assert.True(light.activeSelf);

            go.transform.position = new Vector3(100f, 0f, 0f);
            EngineHost.Step(2);
            Assert.False(animator.enabled);
            Assert.False(light.activeSelf);
        }
    }
}
