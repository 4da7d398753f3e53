using UnityEngine;
using Xunit;

namespace Enemies
{
    public class EnemyAiTests
    {
        // A ground enemy spawns, sees a player within its visibility range and walks to it.
        [Fact]
        public void GroundEnemySeesAPlayerAndGoesToIt()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            EnemyBuilder.CameraRig();
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(8f, 0f));
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            enemy.maxDistanceVisibility = 12f;
            enemy.runSpeed = 100f;
            enemy.gameObject.SetActive(true);
            for (int i = 0; i < 20; i++) { EngineHost.StepSeconds(0.1f); Debug.Log("DBG " + i + " x " + enemy.transform.position.x + " y " + enemy.transform.position.y + " state " + enemy.stateMachine.GetLowestActiveState(enemy.stateMachine.rootState) + " players " + PlayerNetSpawner.SpawnedPlayers.Count + " em " + EnemiesManager.MyInstance.playersList.Count + " grounded " + enemy.IsGrounded); }
            Assert.True(enemy.transform.position.x > 2f);
        }
    }
}
