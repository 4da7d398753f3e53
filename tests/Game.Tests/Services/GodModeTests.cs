/*
 * Spawns a player with a minimal camera rig, then holds the L1 and Circle actions together. It
 * expects both the GodMode state and the static count of players in god mode to follow the
 * godModeEnabled setting. The theory runs once with the setting on and once with it off.
 */
using Rewired;
using UnityEngine;
using Xunit;
using static Services.ServicesWorld;

namespace Services
{
    // Job 37: god mode, enabled by the settings, is entered by holding L1 and Circle together.
    public class GodModeTests
    {
        /// <summary>
        /// A named child Transform, used for the camera's effect, offset and zoom handlers.
        /// </summary>
        static Transform Handler(GameObject parent, string name)
        {
            return Child<Transform>(parent, name);
        }

        /// <summary>
        /// The camera root stays inactive until every reference the camera and its helpers take is
        /// set, and is activated before the player is placed 0.05 above the ground built at 0.
        /// </summary>
        static PlayerControllerCustom SpawnPlayer()
        {
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            GameObject root = new GameObject("CameraRoot");
            root.SetActive(false);
            PlayerCamera camera = Child<PlayerCamera>(root, "PlayerCamera");
            camera.cameraComp = Child<Camera>(camera.gameObject, "MainCamera");
            // The tag makes this camera the one Camera.main finds.
            camera.cameraComp.gameObject.tag = "MainCamera";
            camera.multiPlayerEffectsHandler = Handler(camera.gameObject, "MultiPlayerEffects");
            camera.toolAndCineOffsetHandler = Handler(camera.gameObject, "ToolAndCineOffset");
            camera.zoomDezoomHandler = Handler(camera.gameObject, "ZoomDezoom");
            camera.cameraZoomHandler = Handler(camera.gameObject, "CameraZoom");
            camera.cameraCompPlayground = Child<Camera>(camera.gameObject, "PlaygroundCamera");
            camera.cameraComp.gameObject.AddComponent<Magic.Visual.DepthOfField>().playgroundCamera = camera.cameraCompPlayground;
            Child<CameraSwitching>(camera.gameObject, "CameraSwitching");
            Child<ShakeCam>(camera.gameObject, "ShakeCam");
            FightZoom zoom = Child<FightZoom>(camera.gameObject, "FightZoom");
            // The fight zoom's effect handler is its own object.
            zoom.fightCameraEffectHandler = zoom.gameObject;
            Child<Magic.Visual.ArtSettingScene>(root, "ArtSettingManager").gameObject.AddComponent<Magic.Visual.ArtSettingManager>();
            root.SetActive(true);
            PlayerControllerCustom pc = Players.PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.3f);
            return pc;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HoldingL1AndCircleEntersGodModeOnlyWhenTheSettingsAllowIt(bool enabled)
        {
            TestWorld.Reset();
            PlayerControllerCustom pc = SpawnPlayer();
            // Set after the spawn, so the value that counts is the one in place when the buttons
            // are held.
            GlobalSettingsInfo.singleton.godModeEnabled = enabled;

            ReInput.HostPress(0, RewiredActionTable.L1);
            ReInput.HostPress(0, RewiredActionTable.Circle);
            // Both actions stay held through three steps with no release.
            EngineHost.Step(3);

            Assert.Equal(enabled, pc.stateMachine.IsStateActive("GodMode"));
            // With the setting on exactly this one player counts; with it off none does.
            Assert.Equal(enabled ? 1 : 0, PlayerState_GodMode.playersInGodMode);
        }
    }
}
