/*
 * Drives fights through the input layer. The first test presses Attack once and checks that the
 * hero enters the Attack state, that the animation event enables the hitbox, and that one swing
 * costs the enemy 3 life and no more. The second test checks that Heavy Attack with the stick held
 * down picks a specific attack set. The third checks that a slow-motion hittable object leaves its
 * body's drag unchanged when enabled.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 12: the Attack button through PlayerState_Attack and PlayerFight to the hitbox's FightCollider.
    public class CombatTests
    {
        [Fact]
        public void AttackButtonSwingsTheHitboxOnceAndDamagesTheEnemyInFront()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            // The enemy starts with 10 life at x=2, in front of the hero at x=0, so one swing can
            // reach it.
            AI2DController enemy = PlayerBuilder.Enemy(new Vector2(2f, 0f), 10f);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(10f, enemy.HealthManager.CurrentLife);

            ReInput.HostPress(0, "Attack");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Attack");
            Assert.True(pc.stateMachine.IsStateActive("Attack"));
            // 0.15 s is long enough for the clip event to enable the hitbox and for the hit to
            // land: 10 minus 3 leaves 7.
            EngineHost.StepSeconds(0.15f);
            Assert.True(pc.Fight.attackColliders.attackCol.enabled, "the clip's event turned the hitbox on");
            Assert.Equal(7f, enemy.HealthManager.CurrentLife);

            // One swing hits a target once, however long the hitbox stays on it.
            EngineHost.StepSeconds(1f);
            // Still 7 after another second, even though the hitbox stays on for part of that time.
            Assert.Equal(7f, enemy.HealthManager.CurrentLife);
            Assert.False(pc.Fight.attackColliders.attackCol.enabled);
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
        }

        [Fact]
        public void HeavyAttackWithTheStickHeldDownSwingsTheHeavyAttackNotTheChargedOne()
        {
            // Reuses the ground spawn helper from the movement tests.
            PlayerControllerCustom pc = MovementTests.SpawnOnGround();
            // Charged attacks are enabled, so the test can tell the two heavy attacks apart by the
            // set index chosen.
            Assert.True(GlobalGameParam.singleton.chargedAttackAvailable);

            // The stick is held down for two frames before the button is pressed, so the down
            // input is already read when Heavy Attack arrives; the expected set is index 8.
            ReInput.HostSetAxis(0, "Move Vertical", -1f);
            EngineHost.Step(2);
            ReInput.HostPress(0, "Heavy Attack");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Heavy Attack");
            ReInput.HostSetAxis(0, "Move Vertical", 0f);
            Assert.True(pc.stateMachine.IsStateActive("Attack"));
            Assert.Equal(8, pc.FightP.CurrentAnimAttackSetIndex);
        }

        // An object to hit in slow motion keeps its body's own drag when it is first enabled.
        [Fact]
        public void SlowMotionHittableObjectKeepsItsDragWhenEnabled()
        {
            TestWorld.Reset();
            GameObject go = new GameObject("SlowMoObject");
            // The object is built while inactive, so its enable-time code runs only after its body
            // and arrow are assigned; drag 3 is set before that point.
            go.SetActive(false);
            Rigidbody2D rigid = new GameObject("Body").AddComponent<Rigidbody2D>();
            rigid.transform.parent = go.transform;
            rigid.drag = 3f;
            SlowMotionHittableObject hittable = go.AddComponent<SlowMotionHittableObject>();
            hittable.rigid = rigid;
            hittable.arrow = new GameObject("Arrow").transform;
            go.SetActive(true);
            Assert.Equal(3f, rigid.drag);
        }
    }
}
