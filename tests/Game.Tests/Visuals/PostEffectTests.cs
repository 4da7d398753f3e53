using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: the depth of field orders its layer cameras and switches on their blur when it starts,
    // and the background blur keeps the settings of the art setting the camera is in, blended
    // across a zone's ring.
    public class PostEffectTests
    {
        [Fact]
        public void BackgroundBlurFollowsTheArtSettingOfTheZoneTheCameraIsIn()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            ArtSetting scene = rig.Manager.GetComponent<ArtSetting>();
            scene.enableBlur = true;
            scene.backgroundBlur = 0f;
            ArtSetting zone = rig.Zone(new Vector3(20f, 0f, 0f), 1f).artsetting;
            zone.enableBlur = true;
            zone.backgroundBlur = 1f;
            rig.Start();
            EngineHost.Step(2);

            DepthOfField dof = rig.Main.GetComponent<DepthOfField>();
            BlurPostProcess blur = dof.backgroundCamera.GetComponent<BlurPostProcess>();
            Assert.True(blur.enabled);
            Assert.Equal(-10f, dof.backgroundCamera.depth);
            Assert.True(dof.foregroundCamera.depth < dof.playgroundCamera.depth);
            Assert.True(dof.backgroundCamera.depth < dof.foregroundCamera.depth);
            // Blur 0 to 1 maps onto offsets 0.25 to 0.7.
            Assert.Equal(0.25f, blur.offset, 3);

            rig.MoveCamera(new Vector3(20f, 0f, 0f));
            Assert.Equal(0.7f, blur.offset, 3);
            Assert.Equal(2, blur.iterationBlur);

            rig.MoveCamera(new Vector3(27.5f, 0f, 0f));
            Assert.Equal(0.475f, blur.offset, 3);

            rig.MoveCamera(Vector3.zero);
            Assert.Equal(0.25f, blur.offset, 3);
        }
    }
}
