/*
 * Checks how the gameplay manager's special rules are added, refused and removed, using gravity
 * and ability availability as the visible effects. The first test puts AddSpecialRule and
 * RemoveSpecialRule actions in a small PlayMaker machine and holds the spawner's loadingFinished
 * flag off to show that the rule waits. The other tests call EnableNewRule and DisableRule
 * directly and send BeforeSceneLoading. Physics2D.gravity is read at the start as the reference,
 * since the reverse gravity rule is expected to negate it and then restore it.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Magic.Helpers;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 31: special rules turned on and off by the map's FSM, and their effects.
    public class SpecialRulesTests
    {
        [Fact]
        public void FsmAddsTheRuleOnceLoadingIsDoneAndRemovesIt()
        {
            TestWorld.Reset();
            GlobalGameplayManager manager = LevelScene.Managers();
            // loadingFinished starts false, so the Add state has to wait.
            PlayerNetSpawner spawner = LevelScene.Spawner(loadingFinished: false);
            Vector2 gravity = Physics2D.gravity;

            PlayMakerFSM fsm = new GameObject("MapRules").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Add", new AddSpecialRule { newRule = SpecialRules.RuleType.ReverseGravitySpecialRule });
            fsm.Fsm.AddState("Playing");
            fsm.Fsm.AddState("Remove", new RemoveSpecialRule { ruleType = SpecialRules.RuleType.ReverseGravitySpecialRule });
            fsm.Fsm.AddTransition("Add", "FINISHED", "Playing");
            fsm.Fsm.AddTransition("Playing", "END", "Remove");

            EngineHost.Step(3);                     // still loading: the rule waits
            Assert.Equal("Add", fsm.ActiveStateName);
            Assert.False(manager.specialRules.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule));
            Assert.Equal(gravity, Physics2D.gravity);

            // Once loading is done, two steps must be enough for the rule to be added, gravity
            // negated and Add finished into Playing.
            spawner.loadingFinished = true;
            EngineHost.Step(2);
            Assert.Equal("Playing", fsm.ActiveStateName);
            Assert.True(manager.specialRules.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule));
            Assert.Equal(-gravity, Physics2D.gravity);

            fsm.SendEvent("END");
            EngineHost.Step();
            Assert.False(manager.specialRules.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule));
            Assert.Equal(gravity, Physics2D.gravity);
        }

        [Fact]
        public void SecondEnableOfATypeIsIgnoredAndLoadingANewMapClearsEveryRule()
        {
            TestWorld.Reset();
            GlobalGameplayManager manager = LevelScene.Managers();
            SpecialRules rules = manager.specialRules;
            Vector2 gravity = Physics2D.gravity;

            // Enabling the same type twice must flip gravity only once; had the second call acted,
            // gravity would be back at its start value.
            rules.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, null);
            rules.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, null);
            Assert.Equal(-gravity, Physics2D.gravity);
            Assert.IsType<ReverseGravitySpecialRule>(rules.GetRuleObject(SpecialRules.RuleType.ReverseGravitySpecialRule));

            // The message must clear the rule and its object and give gravity back.
            EventManager.SendMessage(CustomMessage.BeforeSceneLoading);
            Assert.False(rules.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule));
            Assert.Null(rules.GetRuleObject(SpecialRules.RuleType.ReverseGravitySpecialRule));
            Assert.Equal(gravity, Physics2D.gravity);
        }

        [Fact]
        public void AbilitySetRuleNeedsOneBoolPerAbilityAndIsUndoneOnDisable()
        {
            TestWorld.Reset();
            GlobalGameplayManager manager = LevelScene.Managers();
            new GameObject("Abilities").AddComponent<GlobalAbilitySet>();
            AbilityType[] all = GlobalAbilitySet.allAbilityValues;
            AbilityType first = all[0];

            // A bool array one shorter than the ability list is expected to be refused, so the
            // first ability stays available.
            bool[] tooShort = new bool[all.Length - 1];
            manager.specialRules.EnableNewRule(SpecialRules.RuleType.AbilitySet,
                new SpecialRules.SpecialRuleParameters { boolValues = tooShort });
            Assert.True(GlobalAbilitySet.IsAbilityAvailable(first));
            manager.specialRules.DisableRule(SpecialRules.RuleType.AbilitySet, null);

            // Only index 0 is false: the first ability becomes unavailable while the last stays
            // available, and disabling the rule makes the first available again.
            bool[] onlyFirstOff = new bool[all.Length];
            for (int i = 1; i < onlyFirstOff.Length; i++)
            {
                onlyFirstOff[i] = true;
            }
            manager.specialRules.EnableNewRule(SpecialRules.RuleType.AbilitySet,
                new SpecialRules.SpecialRuleParameters { boolValues = onlyFirstOff });
            Assert.False(GlobalAbilitySet.IsAbilityAvailable(first));
            Assert.True(GlobalAbilitySet.IsAbilityAvailable(all[all.Length - 1]));

            manager.specialRules.DisableRule(SpecialRules.RuleType.AbilitySet, null);
            Assert.True(GlobalAbilitySet.IsAbilityAvailable(first));
        }
    }
}
