/*
 * Checks that turning Jump off in the global ability set keeps the hero on the ground, and that an
 * AllScenesLoaded message makes Jump available again. The JumpHeight helper presses Jump, records
 * the peak height, releases and waits, so it can be called twice on the same hero.
 */
using Magic.Helpers;
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 13: the global ability set locks and unlocks what the hero may do.
    public class AbilityTests
    {
        /// <summary>
        /// Holds Jump for 30 one-frame steps and keeps the highest y seen, then releases and waits
        /// 1.5 s before the next call measures again; e.g. start y 0.05 and peak 1.35 give 1.3.
        /// </summary>
        static float JumpHeight(PlayerControllerCustom pc)
        {
            float ground = pc.transform.position.y;
            float top = ground;
            ReInput.HostPress(0, "Jump");
            for (int i = 0; i < 30; i++)
            {
                EngineHost.Step(1);
                top = Mathf.Max(top, pc.transform.position.y);
            }
            ReInput.HostRelease(0, "Jump");
            EngineHost.StepSeconds(1.5f);
            return top - ground;
        }

        [Fact]
        public void LockedJumpIsRefusedUntilTheNextMapLoadUnlocksEveryAbility()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);

            GlobalAbilitySet.EnableAbility(AbilityType.Jump, false);
            Assert.False(pc.IsAbilityAvailable(AbilityType.Jump));
            // Under 0.2 counts as no jump, which leaves room for small drift while the hero
            // settles on the ground.
            Assert.True(JumpHeight(pc) < 0.2f);
            Assert.True(pc.GetIsGrounded());

            // A null sender is enough: the test only needs the message itself to restore the
            // abilities.
            EventManager.SendMessage(null, CustomMessage.AllScenesLoaded);
            Assert.True(pc.IsAbilityAvailable(AbilityType.Jump));
            Assert.True(JumpHeight(pc) > 1f);
        }
    }
}
