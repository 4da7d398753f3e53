/*
 * Each test resets the test world, builds a one-to-four-player fight scene with EnemyBuilder, and
 * creates enemies inactive so their fields can be set before activation. The tests then step the
 * engine by frames or by seconds and read the enemies' HealthManager. They cover three paths: the
 * attacker's fight collider hurting and killing another enemy, a DamageTrigger hurting again after
 * its cooldown, and the enemy's maximum life being recomputed from the player count each time it
 * is enabled.
 */
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class DamageAndHealthTests : EnemyTestsBase
    {
        [Fact]
        public void FightColliderHitsAnEnemyUntilItDiesAndTheKillIsCredited()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            // The victim starts at x = 1.5 with a life of 10, so the two hits below (4, then 6)
            // bring it to exactly 0.
            AI2DController victim = EnemyBuilder.GroundEnemy("victim", new Vector3(1.5f, 0f, 0f), 10f);
            AI2DController attacker = EnemyBuilder.GroundEnemy("attacker", Vector3.zero);
            // Being controlled from input slot 0 is what the kill and damage statistics of
            // hardwareController[0] are read against at the end.
            attacker.isControlled = true;
            attacker.playerIdInputs = 0;
            // The box spans x 0 to 5 and y 0.5 to 1.5, which overlaps the victim's hitbox (x 1 to
            // 2, y 0 to 2).
            EnemyBuilder.AttackBox(attacker, new Vector2(2.5f, 1f), new Vector2(5f, 1f));
            victim.gameObject.SetActive(true);
            attacker.gameObject.SetActive(true);
            EngineHost.Step(2);

            attacker.Fight.SetCurrentAttackValue(4f);
            attacker.Fight.SetCurrentForceValue(new Vector2(4f, 0f));
            attacker.Fight.AttackColliderOn();
            // Six steps with the collider on still give only one hit: 10 - 4 = 6.
            EngineHost.Step(6);

            Assert.Equal(6f, victim.HealthManager.CurrentLife);
            Assert.False(victim.IsDead);
            Assert.True(victim.transform.position.x > 1.5f, "knocked back away from the attacker");

            attacker.Fight.AttackColliderOff();
            // Only the collider switched off and on again with a pause between can hit a second
            // time; a new attack value of 6 then takes the remaining 6.
            EngineHost.StepSeconds(0.6f);
            attacker.Fight.SetCurrentAttackValue(6f);
            attacker.Fight.AttackColliderOn();
            EngineHost.Step(6);

            Assert.Equal(0f, victim.HealthManager.CurrentLife);
            Assert.True(victim.IsDead);
            Assert.True(victim.stateMachine.IsStateActive("Dead"));
            StatisticsManager.PerMapStatistics stats = PlayerNetSpawner.hardwareController[0].perMapStatistics;
            Assert.Equal(1, stats.TotalEnemiesKilled);
            // The credited damage is the sum of both hits, 4 + 6.
            Assert.Equal(10f, stats.TotalDamageDone);
        }

        // A spike trap: the first touch hurts, and after its cooldown the trap switches its collider
        // off and on for one physics step, so an enemy still standing in it is hurt again.
        [Fact]
        public void DamageTriggerHurtsAgainAfterItsCooldown()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            enemy.gameObject.SetActive(true);
            EngineHost.Step(2);

            GameObject spikes = new GameObject("spikes");
            // The object is kept inactive until the trap is configured, so the trap starts with
            // its layers, damage and cooldown already set.
            spikes.SetActive(false);
            BoxCollider2D spikeBox = spikes.AddComponent<BoxCollider2D>();
            spikeBox.isTrigger = true;
            spikeBox.size = new Vector2(2f, 0.5f);
            DamageTrigger trap = EnemyBuilder.Add<DamageTrigger>(spikes);
            // The mask has just the enemy's layer bit set.
            trap.layers = 1 << enemy.gameObject.layer;
            trap.damage = 3f;
            trap.cooldown = 1f;
            spikes.SetActive(true);
            EngineHost.Step(3);
            // 10 - 3 = 7 after the first touch.
            Assert.Equal(7f, enemy.HealthManager.CurrentLife);

            EngineHost.StepSeconds(0.8f);
            // 0.8 s is still inside the 1 s cooldown.
            Assert.Equal(7f, enemy.HealthManager.CurrentLife);
            EngineHost.StepSeconds(0.5f);
            // By 1.3 s the cooldown has passed and the collider's off/on step has hurt the enemy
            // again: 7 - 3 = 4.
            Assert.Equal(4f, enemy.HealthManager.CurrentLife);
        }

        // AI2DController.OnEnable scales the enemy's life with the players in the game, always from
        // the life the prefab gave it, so a pooled enemy reused with fewer players is weaker again.
        [Theory]
        [InlineData(1, 10f)]
        [InlineData(2, 15f)]
        [InlineData(3, 20f)]
        [InlineData(4, 30f)]
        public void EnemyLifeScalesWithThePlayerCount(int players, float expected)
        {
            TestWorld.Reset();
            // All four slots start active, so the first enable gives 10 × 3 = 30.
            EnemyBuilder.FightScene(4);
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            HealthManager health = enemy.GetComponent<HealthManager>();
            health.twoPlayersLifeFactor = 1.5f;
            health.threePlayersLifeFactor = 2f;
            health.fourPlayersLifeFactor = 3f;
            enemy.gameObject.SetActive(true);
            EngineHost.Step(2);
            Assert.Equal(30f, enemy.HealthManager.maxLife);

            enemy.gameObject.SetActive(false);
            for (int i = 0; i < 4; i++)
            {
                // Only the first `players` slots stay active; the next OnEnable reads this count,
                // e.g. 2 players gives 10 × 1.5 = 15.
                PlayerNetSpawner.hardwareController[i].SetActive(i < players);
            }
            enemy.gameObject.SetActive(true);
            EngineHost.Step(2);

            Assert.Equal(expected, enemy.HealthManager.maxLife);
            // The current life is refilled to the new maximum.
            Assert.Equal(expected, enemy.HealthManager.CurrentLife);
        }
    }
}
