/*
 * Builds a level with one player and starts cinematics three ways: a trigger zone the player runs
 * into, a zone launched by Activate and then skipped, and a fast cine that pans the camera to a
 * target and back. Each test saves CustomSceneManager.currentMapType and, in finally, restores it
 * and clears CinematicManager.isInCinematic. Both are static, so a failed assertion would
 * otherwise leak them into later tests. Movement comes from ReInput.HostSetAxis on player 0's
 * horizontal axis, which the finally also zeroes.
 */
using CinemaDirector;
using Magic.Helpers;
using Rewired;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 26: a player entering a cinematic zone starts its cutscene; the players are frozen and
    // hidden while it plays and released when it ends.
    public class CinematicTests
    {
        [Fact]
        public void EnteringTheZonePlaysTheCutsceneWithThePlayerFrozenAndHiddenThenReleasesIt()
        {
            TestWorld.Reset();
            CustomSceneManager.MapType mapTypeBefore = CustomSceneManager.currentMapType;
            try
            {
                PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
                GameObject loaderGo = new GameObject("ScenesLoader");
                loaderGo.SetActive(false);
                // The loader is added while inactive and marked loaded before Awake is called by
                // hand, so Awake sees a loader that has already finished.
                ScenesLoader loader = loaderGo.AddComponent<ScenesLoader>();
                loader.loaded = true;
                loader.Awake();                                   // the level's loader, done loading
                CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
                EngineHost.StepSeconds(0.5f);

                Cutscene cutscene = new GameObject("BridgeCutscene").AddComponent<Cutscene>();
                cutscene.Duration = 1f;
                GameObject zoneGo = new GameObject("CinematicZone");
                zoneGo.SetActive(false);
                // Centred at x 6 with a width of 1, the box spans x 5.5 to 6.5. Its height of 4
                // around y 1 covers y -1 to 3, which includes the player standing at y 0.05.
                zoneGo.transform.position = new Vector3(6f, 1f, 0f);
                BoxCollider2D box = zoneGo.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(1f, 4f);
                CinematicZoneTrigger zone = zoneGo.AddComponent<CinematicZoneTrigger>();
                zone.cinematicToLaunch = cutscene;
                zone.cinematicCameraStart = new GameObject("CineCamera").AddComponent<Camera>();
                // The camera takes 1.5 s to move to the cinematic camera and 1.5 s to come back;
                // the step lengths below are sized to these times.
                zone.transitionInTime = 1.5f;
                zone.transitionOutTime = 1.5f;
                zone.transitionCurveIn = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                zone.transitionCurveOut = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                zoneGo.SetActive(true);
                EventManager.SendMessage(CustomMessage.MoveCameraToGoodPlaceDone);   // the loading's camera placing is done

                ReInput.HostSetAxis(0, "Move Horizontal", 1f);
                EngineHost.StepSeconds(1f);                       // runs into the zone at x 5.5
                Assert.True(CinematicManager.isInCinematic);
                Assert.Same(cutscene, CinematicManager.currentCine);
                Assert.True(player.WillNeverMove);
                Assert.True(player.Invisible);
                // The player must stay within 0.5 units over 0.3 s while the input is still held
                // right, so only small settling is allowed.
                float frozenX = player.transform.position.x;
                EngineHost.StepSeconds(0.3f);
                Assert.InRange(player.transform.position.x, frozenX - 0.5f, frozenX + 0.5f);

                EngineHost.StepSeconds(2.5f);                     // cutscene (1 s) and the way back (1.5 s)
                Assert.False(CinematicManager.isInCinematic);
                Assert.False(player.WillNeverMove);
                Assert.False(player.Invisible);
                float releasedX = player.transform.position.x;
                EngineHost.StepSeconds(0.5f);
                // More than 2 units in 0.5 s shows that the held input moves the player again.
                Assert.True(player.transform.position.x > releasedX + 2f);   // runs again
                ReInput.HostSetAxis(0, "Move Horizontal", 0f);

                // The zone triggers only once.
                player.transform.position = new Vector3(0f, 0.05f, 0f);
                // The player starts again at x 0 and runs through the same zone with the same
                // input, so a second launch would show up here.
                ReInput.HostSetAxis(0, "Move Horizontal", 1f);
                EngineHost.StepSeconds(1f);
                Assert.False(CinematicManager.isInCinematic);
            }
            finally
            {
                // Zeroes the held axis even when an assertion fails, so later tests don't start
                // with the player running.
                ReInput.HostSetAxis(0, "Move Horizontal", 0f);
                CinematicManager.isInCinematic = false;
                CustomSceneManager.currentMapType = mapTypeBefore;
            }
        }

        /// <summary>
        /// Runs twice. A skippable cutscene ends on the skip, while a non-skippable one keeps the
        /// cinematic on and the player frozen.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SkipEndsASkippableCutsceneAtOnce(bool skippable)
        {
            TestWorld.Reset();
            CustomSceneManager.MapType mapTypeBefore = CustomSceneManager.currentMapType;
            try
            {
                PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
                GameObject loaderGo = new GameObject("ScenesLoader");
                loaderGo.SetActive(false);
                ScenesLoader loader = loaderGo.AddComponent<ScenesLoader>();
                loader.loaded = true;
                loader.Awake();
                CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
                EngineHost.StepSeconds(0.5f);

                GameObject cineGo = new GameObject("LongCutscene");
                Cutscene cutscene = cineGo.AddComponent<Cutscene>();
                // At 20 s, the cutscene is far longer than the 3 s stepped here, so only the skip
                // can end it within the test.
                cutscene.Duration = 20f;
                cutscene.IsSkippable = skippable;
                SkipCinematicActivable skip = cineGo.AddComponent<SkipCinematicActivable>();
                GameObject zoneGo = new GameObject("CinematicZone");
                zoneGo.SetActive(false);
                CinematicZoneTrigger zone = zoneGo.AddComponent<CinematicZoneTrigger>();
                // With trigger launch off and no collider on the zone, only the Activate call
                // below starts the cutscene.
                zone.launchOnTriggerEnter = false;
                zone.cinematicToLaunch = cutscene;
                zone.cinematicCameraStart = new GameObject("CineCamera").AddComponent<Camera>();
                zone.transitionInTime = 1.5f;
                zone.transitionOutTime = 1.5f;
                zoneGo.SetActive(true);
                EventManager.SendMessage(CustomMessage.MoveCameraToGoodPlaceDone);

                zone.Activate();                                  // launched by a switch or an FSM
                EngineHost.StepSeconds(1f);
                Assert.True(CinematicManager.isInCinematic);
                skip.Activate();
                EngineHost.StepSeconds(2f);
                // Two seconds after the skip, the cinematic state and the frozen player both match
                // the opposite of skippable.
                Assert.Equal(!skippable, CinematicManager.isInCinematic);
                Assert.Equal(!skippable, player.WillNeverMove);
            }
            finally
            {
                CinematicManager.isInCinematic = false;
                CustomSceneManager.currentMapType = mapTypeBefore;
            }
        }

        [Fact]
        public void FastCineShowsItsTargetWithThePlayerFrozenThenGivesTheCameraBack()
        {
            TestWorld.Reset();
            CustomSceneManager.MapType mapTypeBefore = CustomSceneManager.currentMapType;
            try
            {
                PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
                PlayerCamera camera = PlayerCamera.singleton;
                CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
                EngineHost.StepSeconds(0.5f);

                GameObject zoneGo = new GameObject("ShowTheGate");
                zoneGo.SetActive(false);
                zoneGo.transform.position = new Vector3(4f, 1f, 0f);
                BoxCollider2D box = zoneGo.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(1f, 4f);
                FastCineTrigger fastCine = zoneGo.AddComponent<FastCineTrigger>();
                Transform gate = new GameObject("Gate").transform;
                gate.position = new Vector3(30f, 0f, 0f);
                fastCine.allTargets = new[] { new FastCineTrigger.FastCineTarget { target = gate } };
                zoneGo.SetActive(true);

                // Placing the player inside the zone at x 4 starts the fast cine, with no run
                // needed.
                player.transform.position = new Vector3(4f, 0.05f, 0f);
                EngineHost.StepSeconds(1.3f);                     // 1 s to the gate, then 0.5 s on it
                Assert.True(CinematicManager.isInCinematic);
                Assert.True(player.WillNeverMove);
                // The camera's tool and cine offset handler must sit near the gate at x 30, within
                // 28 to 31.
                Assert.InRange(camera.toolAndCineOffsetHandler.position.x, 28f, 31f);

                EngineHost.StepSeconds(5f);                       // fades back to the players
                Assert.False(CinematicManager.isInCinematic);
                Assert.False(player.WillNeverMove);
                // A zero local offset shows that the handler has fully returned to the players'
                // camera.
                Assert.Equal(Vector3.zero, camera.toolAndCineOffsetHandler.localPosition);
            }
            finally
            {
                CinematicManager.isInCinematic = false;
                CustomSceneManager.currentMapType = mapTypeBefore;
            }
        }
    }
}
