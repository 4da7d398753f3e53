using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 13: holding PowerUp turns the hero into its animal form through the IN transition; when the
    // form's power runs out it turns back through the OUT transition.
    public class TransformationTests
    {
        // The hero spawned on ground in a level with its camera, settled.
        static PlayerControllerCustom OnGround(GameObject hero)
        {
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            return pc;
        }

        [Fact]
        public void HoldingPowerUpTransformsIntoTheTigerUntilItsPowerRunsOut()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.TransformingHeroPrefab();
            PlayerControllerCustom pc = OnGround(hero);
            TransformationManager tm = pc.transformationManager;
            Assert.Equal(2, tm.Controllers.Length);
            PlayerControllerCustom tiger = tm.Controllers[1];
            Assert.IsType<PlayerStateMachine_Tiger>(tiger.stateMachine);
            Assert.False(tm.IsTransformed);

            pc.FightP.CurrentPowerUpRessource = pc.FightP.maxPowerUpRessource;
            ReInput.HostPress(0, "PowerUp");
            EngineHost.Step(3);
            Assert.True(tm.IsInTransitionTransform_In);
            EngineHost.StepSeconds(1f);
            ReInput.HostRelease(0, "PowerUp");
            Assert.True(tm.IsTransformed);
            Assert.False(tm.IsInTransitionTransform_In);
            Assert.True(tiger.isControllerInUse);
            Assert.False(pc.isControllerInUse);
            Assert.True(tiger.stateMachine.IsStateActive("NormalMovement"));

            // 100 power at 50 a second: after two seconds the OUT transition gives the hero back.
            EngineHost.StepSeconds(3f);
            Assert.False(tm.IsTransformed);
            Assert.False(tm.IsInTransitionTransform_Out);
            Assert.True(pc.isControllerInUse);
            Assert.False(tiger.isControllerInUse);
            Assert.True(Mathf.Abs(pc.transform.position.x - tiger.transform.position.x) < 2f, "the hero comes back where the tiger was");
        }

        // The cape, put away when the hero turns into the tiger, is worn again when it turns back.
        [Fact]
        public void TheHeroGetsItsCapeBackWhenTheTigerTurnsBack()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.TransformingHeroPrefab();
            hero.GetComponent<OnSpawnPlayer>().cape = EngineHost.CreatePrefab("Cape");
            PlayerControllerCustom pc = OnGround(hero);
            Assert.True(pc.capeGameObject.activeSelf);

            pc.FightP.CurrentPowerUpRessource = pc.FightP.maxPowerUpRessource;
            ReInput.HostPress(0, "PowerUp");
            EngineHost.StepSeconds(1f);
            ReInput.HostRelease(0, "PowerUp");
            Assert.True(pc.transformationManager.IsTransformed);
            Assert.False(pc.capeGameObject.activeSelf);

            EngineHost.StepSeconds(3f);
            Assert.False(pc.transformationManager.IsTransformed);
            Assert.True(pc.capeGameObject.activeSelf, "the hero wears its cape again");
        }

        // The eagle's IN transition pushes along its force curve from the start of the curve: a
        // push that fades out lifts the hero as it turns into the eagle.
        [Fact]
        public void TheEagleTakesOffOnTheStartOfItsForceCurve()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.TransformingHeroPrefab(typeof(PlayerStateMachine_Eagle),
                Transformation_Type.Eagle_IN, typeof(TransformationTransitionEagle_IN),
                Transformation_Type.Eagle_OUT, typeof(TransformationTransitionEagle_OUT));
            TransformationTransitionEagle_IN rise = hero.GetComponent<OnSpawnPlayer>().transformationGameObject.GetComponent<TransformationTransitionEagle_IN>();
            rise.forceToApply = new Vector3(0f, 100f, 0f);
            rise.curveForce = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            PlayerControllerCustom pc = OnGround(hero);

            pc.FightP.CurrentPowerUpRessource = pc.FightP.maxPowerUpRessource;
            ReInput.HostPress(0, "PowerUp");
            EngineHost.StepSeconds(0.6f);
            ReInput.HostRelease(0, "PowerUp");
            Assert.True(pc.transformationManager.IsTransformed);
            Assert.True(pc.transformationManager.Controllers[1].transform.position.y > 1f, "the eagle rises");
        }

        // A cinematic that hides the players while the hero is the tiger shows the tiger again
        // when it ends.
        [Fact]
        public void TheTigerHiddenByACinematicIsShownAgainWhenItEnds()
        {
            TestWorld.Reset();
            CustomSceneManager.MapType mapTypeBefore = CustomSceneManager.currentMapType;
            try
            {
                PlayerControllerCustom pc = OnGround(PlayerBuilder.TransformingHeroPrefab());
                pc.FightP.CurrentPowerUpRessource = pc.FightP.maxPowerUpRessource;
                ReInput.HostPress(0, "PowerUp");
                EngineHost.StepSeconds(1f);
                ReInput.HostRelease(0, "PowerUp");
                PlayerControllerCustom tiger = pc.transformationManager.Controllers[1];
                Assert.True(pc.transformationManager.IsTransformed);

                CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
                CinematicManager.StartFastCinematic();
                Assert.True(tiger.Invisible);
                CinematicManager.StopCurrentFastCine();
                Assert.False(tiger.Invisible);
            }
            finally
            {
                CinematicManager.isInCinematic = false;
                CustomSceneManager.currentMapType = mapTypeBefore;
            }
        }
    }
}
