using UnityEngine;
using Xunit;

namespace Level
{
    // Job 31: the always-fly rule sends every player into fly mode with its cloud, keeps them free
    // to fly while on, and lands them (cloud gone, back to normal movement) when it is removed.
    public class AlwaysFlyRuleTests
    {
        [Fact]
        public void AlwaysFlyPutsThePlayerOnItsCloudAndRemovingItLandsIt()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            // The hero prefab's fly state holds the cloud that follows the player.
            hero.GetComponent<PlayerStateMachine>().flyMode.objectFollowingPlayerPrefab = EngineHost.CreatePrefab("Cloud");
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.3f);
            SpecialRules rules = GlobalGameplayManager.singleton.specialRules;

            rules.EnableNewRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            EngineHost.StepSeconds(0.3f);
            Assert.True(player.stateMachine.IsStateActive("FlyMode"));
            Assert.True(player.CanEnterFlyMode);
            Assert.True(player.DisabledGravity);
            Assert.NotNull(player.GetFlyModeObject());

            rules.DisableRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            EngineHost.StepSeconds(0.3f);
            Assert.False(player.stateMachine.IsStateActive("FlyMode"));
            Assert.True(player.stateMachine.IsStateActive("NormalMovement"));
            Assert.False(player.CanEnterFlyMode);
            Assert.True(player.GetFlyModeObject() == null);
        }

        // With attach-only flight the hero flies once its cloud reaches it; leaving before that gives
        // back the fall speed cap lowered meanwhile.
        [Fact]
        public void AttachOnlyFlightStartsWhenTheCloudArrivesAndLeavingBeforeRestoresTheFallCap()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            PlayerState_FlyMode fly = hero.GetComponent<PlayerStateMachine>().flyMode;
            fly.objectFollowingPlayerPrefab = EngineHost.CreatePrefab("Cloud");
            fly.onlyFlyIfObjectAttached = true;
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.3f);
            SpecialRules rules = GlobalGameplayManager.singleton.specialRules;
            float maxSpeedY = player.maxSpeedY;

            rules.EnableNewRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            rules.DisableRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            EngineHost.StepSeconds(0.3f);
            Assert.True(player.stateMachine.IsStateActive("NormalMovement"));
            Assert.Equal(maxSpeedY, player.maxSpeedY, 3);

            rules.EnableNewRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            EngineHost.StepSeconds(0.3f);
            Assert.True(player.stateMachine.IsStateActive("FlyMode"));
            Assert.True(player.DisabledGravity, "flying on the cloud");
            Assert.Equal(maxSpeedY, player.maxSpeedY, 3);
        }

        // While the rule is on, a fly-mode action whose target holds no object lets its FSM go on.
        [Fact]
        public void FlyModeActionWithNoTargetLetsItsFsmGoOn()
        {
            TestWorld.Reset();
            LevelScene.Managers();
            GlobalGameplayManager.singleton.specialRules.EnableNewRule(SpecialRules.RuleType.AlwaysFlyMode, null);
            PlayMakerFSM fsm = new GameObject("FlyAll").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Fly", new HutongGames.PlayMaker.Actions.SetFlyMode { target = new HutongGames.PlayMaker.FsmGameObject() });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Fly", "FINISHED", "Done");
            EngineHost.Step(2);
            Assert.Equal("Done", fsm.ActiveStateName);
        }
    }
}
