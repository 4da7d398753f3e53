/*
 * Builds a camera with a child shake object, then drives it from a PlayMaker FSM whose states each
 * run a ShakeCamera action and are reached by global events. A heavy timed shake must push the
 * child well off its rest position and then stop. An infinite light shake must still run after
 * four times its preset length. A state whose action has startShake false must stop it.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 29: the level's FSM shakes the camera through ShakeCam; a timed shake fades out and ends,
    // an infinite one lasts until the FSM stops it.
    public class CameraShakeTests
    {
        static ShakeCam Camera()
        {
            // The shake object stays inactive until its curves are set, because Unity runs Awake
            // and OnEnable of a component added to an inactive object only when it is activated.
            GameObject cam = new GameObject("MainCamera");
            GameObject shakeGo = new GameObject("Shake");
            shakeGo.transform.SetParent(cam.transform, false);
            shakeGo.SetActive(false);
            ShakeCam shake = shakeGo.AddComponent<ShakeCam>();
            // A curve held at 1 from 0 to 1000 makes each axis factor 1 at any time the test
            // reaches, so the offset depends only on the preset and the envelope.
            AnimationCurve one = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1000f, 1f));
            shake.xChange = one;
            shake.yChange = one;
            shake.zChange = one;
            // The envelope falls linearly from 1 to 0, so a shake's offset should fade toward rest
            // as it ends.
            shake.envelope = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            shakeGo.SetActive(true);
            return shake;
        }

        [Fact]
        public void TimedShakeMovesTheCameraThenSettlesAndInfiniteShakeLastsUntilStopped()
        {
            TestWorld.Reset();
            ShakeCam shake = Camera();
            PlayMakerFSM fsm = new GameObject("BossIntro").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Hit", new ShakeCamera { type = ShakeCam.ShakeCamType.normal, preset = ShakeCam.ShakeCamPreset.heavy });
            fsm.Fsm.AddState("Quake", new ShakeCamera { type = ShakeCam.ShakeCamType.infinite, preset = ShakeCam.ShakeCamPreset.light });
            fsm.Fsm.AddState("Calm", new ShakeCamera { startShake = false });
            fsm.Fsm.AddGlobalTransition("HIT", "Hit");
            fsm.Fsm.AddGlobalTransition("QUAKE", "Quake");
            fsm.Fsm.AddGlobalTransition("CALM", "Calm");
            EngineHost.Step();

            fsm.SendEvent("HIT");
            EngineHost.StepSeconds(0.1f);
            Assert.True(shake.IsShaking);
            // The bound of 3 is half of the full heavy amplitude, so this holds while the envelope
            // is still above 0.5.
            Assert.True(shake.transform.localPosition.x > 3f);       // heavy: 6 units at full envelope

            EngineHost.StepSeconds(1f);                               // heavy lasts 0.9 s
            // After 1.1 s in all, the 0.9 s heavy shake is over, and its offset must be within 0.2
            // of rest.
            Assert.False(shake.IsShaking);
            Assert.InRange(shake.transform.localPosition.x, -0.2f, 0.2f);

            fsm.SendEvent("QUAKE");
            EngineHost.StepSeconds(2f);                               // light lasts 0.5 s, but loops
            // Two seconds is four light lengths, so this is true only because the infinite type
            // keeps repeating.
            Assert.True(shake.IsShaking);

            fsm.SendEvent("CALM");
            // One step is enough for the Calm state's action to end the shake.
            EngineHost.Step();
            Assert.False(shake.IsShaking);
        }
    }
}
