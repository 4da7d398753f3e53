using UnityEngine;
using Xunit;

namespace Enemies
{
    public class EnemyAiTests
    {
        // A ground enemy spawns, sees a player within its visibility range, walks to it and bites
        // it; hurt to death, it drops its checkpoint lume and goes.
        [Fact]
        public void GroundEnemyGoesToThePlayerAttacksAndDropsALumeWhenKilled()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            EnemyBuilder.CameraRig();
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(8f, 0f));
            EngineHost.Step(1);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            EnemiesManager.MyInstance.enemySizeCategory[0].rangeX = 1.5f;
            EnemyBuilder.LumeFx();
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            enemy.maxDistanceVisibility = 12f;
            enemy.runSpeed = 100f;
            EnemyBuilder.MeleeAttack(enemy, 2f);
            enemy.gameObject.SetActive(true);

            EngineHost.StepSeconds(1f);
            Assert.True(enemy.stateMachine.IsStateActive("GoToTarget"));
            Assert.True(enemy.transform.position.x > 1f, "walks toward the player");

            float life = player.HealthManager.CurrentLife;
            for (int i = 0; i < 50 && player.HealthManager.CurrentLife == life; i++)
            {
                EngineHost.StepSeconds(0.1f);
            }
            Assert.Equal(life - 2f, player.HealthManager.CurrentLife);

            enemy.HealthManager.ApplyDamage(10f, player.gameObject);
            Assert.True(enemy.stateMachine.IsStateActive("Dead"));
            CheckPointLumeOnEnable lume = Object.FindObjectOfType<CheckPointLumeOnEnable>();
            Assert.NotNull(lume);
            Assert.True(Mathf.Abs(lume.transform.position.x - enemy.transform.position.x) < 0.01f);
            EngineHost.StepSeconds(1.5f);
            Assert.True(enemy == null || !enemy.gameObject.activeInHierarchy, "the body is gone");
        }
    }
}
