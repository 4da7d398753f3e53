using UnityEngine;
using Xunit;

namespace Players
{
    // Job 13 (soul mode): the soul mode rule turns a hero already in the level into a soul bound to
    // the player by a spring, and leaving the rule gives the hero its damage receiver back.
    public class SoulModeTests
    {
        [Fact]
        public void SoulModeRuleTiesASoulToThePlayerBySpring()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            GameObject soulPrefab = PlayerBuilder.SoulLoaded();
            UnderworldSoulParam.singleton.SoulPrefab = null;

            SpecialRules.SpecialRuleParameters parameters = new SpecialRules.SpecialRuleParameters();
            parameters.stringValues = new string[] { "None" };
            GlobalGameplayManager.singleton.specialRules.EnableNewRule(SpecialRules.RuleType.SoulMode, parameters);
            EngineHost.Step(3);
            // The soul waits for its look to arrive.
            Assert.Null(pc.underworldSoul);

            UnderworldSoulParam.singleton.SoulPrefab = soulPrefab;
            EngineHost.Step(3);
            Assert.NotNull(pc.underworldSoul);
            SpringJoint2D spring = pc.underworldSoul.GetComponent<SpringJoint2D>();
            Assert.Same(pc.RigidB2D, spring.connectedBody);
            Assert.Equal(UnderworldSoulParam.singleton.anchorDistance + pc.visualCenterOffset.y, spring.distance, 3);

            GlobalGameplayManager.singleton.specialRules.DisableRule(SpecialRules.RuleType.SoulMode, parameters);
            Assert.False(GlobalGameplayManager.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.SoulMode));
            Assert.Null(UnderworldSoulParam.singleton.SoulPrefab);
        }
    }
}
