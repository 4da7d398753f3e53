/*
 * Tests of how the art-setting manager drives exposure, read from the AmplifyColorEffect on the
 * compositing object. ArtRig builds the scene parts a level holds. Tests configure the rig and add
 * zones before ArtRig.Start activates the manager, then move the camera or switch timed looks and
 * step the engine. Zone exposures are blended with the scene default of 1 by the camera's
 * position, while a timed look added through DirectArtSetting or a PlayMaker action fades in and
 * out over its duration and is dropped from the manager's directArtsettings list when it ends.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: ArtSettingManager blends the art setting of the zone the camera looks into over the
    // scene's default, by how deep the camera is in the zone.
    public class ArtSettingTests
    {
        [Fact]
        public void ExposureBlendsTowardTheZoneTheCameraEnters()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Manager.GetComponent<ArtSetting>().enableExposure = true;
            rig.Manager.GetComponent<ArtSetting>().exposure = 1f;
            // The zone is centred at x = 20, with a main radius of 5 and a blend ring of 5, so the
            // camera gets the full zone value within 5 units along x and the default from 10 units
            // out.
            rig.Zone(new Vector3(20f, 0f, 0f), 3f);
            rig.Start();

            // Two steps let the activated manager start and apply the default setting before the
            // first read.
            EngineHost.Step(2);
            Assert.Equal(1f, rig.Grading.Exposure, 3);

            // Inside the zone's main radius: the zone's exposure.
            rig.MoveCamera(new Vector3(20f, 0f, 0f));
            Assert.Equal(3f, rig.Grading.Exposure, 3);

            // Halfway across the blend ring: halfway between the two.
            rig.MoveCamera(new Vector3(27.5f, 0f, 0f));
            Assert.Equal(2f, rig.Grading.Exposure, 3);

            // The origin is 20 units from the zone, outside its ring, so the default exposure of 1
            // comes back.
            rig.MoveCamera(new Vector3(0f, 0f, 0f));
            Assert.Equal(1f, rig.Grading.Exposure, 3);
        }

        [Fact]
        public void ZoneAppliesAgainWhenTheCameraComesBack()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Manager.GetComponent<ArtSetting>().enableExposure = true;
            rig.Zone(new Vector3(20f, 0f, 0f), 3f);
            rig.Start();
            EngineHost.Step(2);

            // Three round trips check that entering and leaving the zone works every time, not
            // only on the first entry.
            for (int visit = 0; visit < 3; visit++)
            {
                rig.MoveCamera(new Vector3(20f, 0f, 0f));
                Assert.Equal(3f, rig.Grading.Exposure, 3);
                rig.MoveCamera(Vector3.zero);
                Assert.Equal(1f, rig.Grading.Exposure, 3);
            }
        }

        [Fact]
        public void CameraWithoutLensOrShadowTakesEachZoneItMovesInto()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            // DestroyImmediate removes the lens and shadow parts at once, before the manager
            // starts; a plain Destroy would only take effect at the end of the frame.
            Object.DestroyImmediate(rig.Main.GetComponent<LensFilter>());
            Object.DestroyImmediate(rig.Main.GetComponent<AnimateShadow>());
            rig.Manager.GetComponent<ArtSetting>().enableExposure = true;
            rig.Zone(new Vector3(20f, 0f, 0f), 3f);
            // The zones are 20 units apart, so each camera stop lies outside the other zone's
            // 10-unit reach, and the camera moves straight from zone to zone without the default
            // in between.
            rig.Zone(new Vector3(40f, 0f, 0f), 2f);
            rig.Start();
            EngineHost.Step(2);

            for (int visit = 0; visit < 2; visit++)
            {
                rig.MoveCamera(new Vector3(20f, 0f, 0f));
                Assert.Equal(3f, rig.Grading.Exposure, 3);
                rig.MoveCamera(new Vector3(40f, 0f, 0f));
                Assert.Equal(2f, rig.Grading.Exposure, 3);
            }
        }

        [Fact]
        public void TimedLookFadesInHoldsAndFadesOutWhenSwitchedOff()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Manager.GetComponent<ArtSetting>().enableExposure = true;
            rig.Start();
            var go = new GameObject("flash");
            go.SetActive(false);
            var look = ArtRig.Gradients(go.AddComponent<ArtSetting>());
            look.enableExposure = true;
            look.exposure = 3f;
            look.duration = 1f;
            // With a linear curve and a duration of 1, the weight after 0.5 s is 0.5, so exposure
            // is 1 + 0.5 × (3 − 1) = 2. The 1-decimal precision allows for frame steps.
            look.blendCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            var direct = go.AddComponent<DirectArtSetting>();
            direct.directArtSetting = new[] { look };
            // autoPlay starts the look when its object is enabled, and autoFadeOutOnDisable fades
            // it out when the object is disabled, so SetActive alone drives both fades.
            direct.autoPlay = true;
            direct.autoFadeOutOnDisable = true;
            // The look's object stays inactive through these steps, so the fade-in starts on
            // go.SetActive(true) with the manager already running.
            EngineHost.Step(2);

            go.SetActive(true);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(2f, rig.Grading.Exposure, 1);
            EngineHost.StepSeconds(1f);
            Assert.Equal(3f, rig.Grading.Exposure, 3);

            go.SetActive(false);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(2f, rig.Grading.Exposure, 1);
            // 0.5 s plus 0.6 s passes the 1 s duration, so the fade-out has ended and the look
            // must be gone from the manager's list.
            EngineHost.StepSeconds(0.6f);
            Assert.Equal(1f, rig.Grading.Exposure, 3);
            Assert.Empty(rig.Manager.directArtsettings);
        }

        [Fact]
        public void FsmActionSwitchesATimedLookOnThenOff()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Start();
            var go = new GameObject("flash");
            go.SetActive(false);
            var look = ArtRig.Gradients(go.AddComponent<ArtSetting>());
            look.duration = 1f;
            var fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            // The "On" state activates the look and the "Off" state deactivates it; when "On"
            // ends, its FINISHED event leads to "Off", so both actions run within the two steps.
            fsm.Fsm.AddState("On", new ActivateArtSetting { gameObject = new FsmOwnerDefault(), artsetting = look });
            fsm.Fsm.AddState("Off", new ActivateArtSetting { gameObject = new FsmOwnerDefault(), artsetting = look, activate = false });
            fsm.Fsm.AddTransition("On", "FINISHED", "Off");
            EngineHost.Step(2);

            Assert.Equal("Off", fsm.ActiveStateName);
            // Exposure is not enabled on this look, so only the manager's list is checked: it is
            // empty after both actions have run.
            Assert.Empty(rig.Manager.directArtsettings);
        }
    }

    // What a level's scene holds for the art settings: the manager with the scene's default setting,
    // the main camera with its lens, shadow and depth-of-field parts, the background camera with its
    // blur and shake, and the compositing object. Zones are art-setting spheres.
    sealed class ArtRig
    {
        public readonly ArtSettingManager Manager;
        public readonly Camera Main;

        public ArtRig()
        {
            // The editor parameters' ramp textures: render-texture assets that the shipped JSON
            // can't hold.
            GlobalParam.GlobalEditorParam.fogRampRt = new RenderTexture(256, 1, 0);
            GlobalParam.GlobalEditorParam.shadowRampRt = new RenderTexture(256, 1, 0);
            var background = new GameObject("background camera");
            background.AddComponent<Camera>().enabled = false;
            background.AddComponent<BlurPostProcess>();
            background.AddComponent<BrownianMotionReference>().brownianMotion = background.AddComponent<BrownianMotion>();

            Main = Scene.Camera(Vector3.zero);
            // The main camera stays inactive while the depth-of-field cameras and its other parts
            // are added, so they start with their references set when it is reactivated.
            Main.gameObject.SetActive(false);
            var dof = Main.gameObject.AddComponent<DepthOfField>();
            dof.backgroundCamera = background.GetComponent<Camera>();
            dof.playgroundCamera = OffCamera("playground camera");
            dof.foregroundCamera = OffCamera("foreground camera");
            Main.gameObject.AddComponent<LensFilter>();
            Main.gameObject.AddComponent<AnimateShadow>();
            Main.gameObject.SetActive(true);

            new GameObject("compositing").AddComponent<BackgroundFromRT>();

            var go = new GameObject("art settings");
            // The manager's object stays inactive until Start, so tests can add zones and change
            // the default setting before the manager first runs.
            go.SetActive(false);
            Manager = go.AddComponent<ArtSettingManager>();
            Manager.useQualitySetting = false;
            Manager.skyBox = new Material(Shader.Find("Skybox/Procedural"));
            // GetComponent here relies on adding ArtSettingManager having also put ArtSetting and
            // ArtSettingScene on the object; the scene's default setting is that ArtSetting.
            go.GetComponent<ArtSettingScene>().defaultArtSetting = Gradients(go.GetComponent<ArtSetting>());
        }

        public AmplifyColorEffect Grading
        {
            // The effect is looked up again on each read. The rig never adds AmplifyColorEffect
            // itself, so the object holding BackgroundFromRT must bring it.
            get { return Object.FindObjectOfType<BackgroundFromRT>().GetComponent<AmplifyColorEffect>(); }
        }

        // A zone of main radius 5 and blend ring 5 whose setting asks for `exposure`.
        public ArtSettingSphere Zone(Vector3 at, float exposure)
        {
            var go = new GameObject("zone");
            go.transform.position = at;
            var setting = Gradients(go.AddComponent<ArtSetting>());
            setting.enableExposure = true;
            setting.exposure = exposure;
            var sphere = go.AddComponent<ArtSettingSphere>();
            sphere.artsetting = setting;
            sphere.main = 5f;
            sphere.blend = 5f;
            return sphere;
        }

        private static Camera OffCamera(string name)
        {
            var cam = new GameObject(name).AddComponent<Camera>();
            cam.enabled = false;
            return cam;
        }

        // An art setting's gradients, never null in a saved scene.
        public static ArtSetting Gradients(ArtSetting setting)
        {
            setting.shadowGradient = new Gradient();
            // This relies on the ArtSetting's object also holding a FogSetting.
            setting.GetComponent<FogSetting>().fogZ = new Gradient();
            return setting;
        }

        public void Start()
        {
            Manager.gameObject.SetActive(true);
        }

        public void MoveCamera(Vector3 to)
        {
            // The offset of −10 on z puts the camera in front of the plane at the same x and y.
            // The single step lets the manager react before the test reads exposure.
            Main.transform.position = to + new Vector3(0f, 0f, -10f);
            EngineHost.Step();
        }
    }
}
