using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class FightZoneTests : EnemyTestsBase
    {
        // When a player-side body is spawned the enemies manager gives it two fight zones, one on
        // each side at the size category's rangeX; while enemies of that size are about, it keeps
        // them placed, and shuts the one whose side a wall closes within the waiting distance.
        [Fact]
        public void PlayerGetsAFightZoneOnEachSideAndTheOneFacingAWallIsShut()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1, true);
            EnemiesManager.MyInstance.enemySizeCategory[0].rangeX = 3f;
            EnemiesManager.MyInstance.enemySizeCategory[0].offsetFromPlayerInWaitingZone = 4f;
            AI2DController grunt = EnemyBuilder.GroundEnemy("grunt", new Vector3(-10f, 0f, 0f));
            AI2DController hero = EnemyBuilder.GroundEnemy("hero", new Vector3(10f, 0f, 0f));
            hero.isControlled = true;
            hero.playerIdInputs = 0;
            hero.inputHandler = EnemyBuilder.Add<InputHandler>(hero.gameObject);
            hero.inputHandler.controller = hero;
            grunt.gameObject.SetActive(true);
            hero.gameObject.SetActive(true);
            GameObject wall = new GameObject("wall");
            wall.layer = LayerMask.NameToLayer("Ground");
            wall.transform.position = new Vector3(13.5f, 5f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 10f);
            EngineHost.Step(2);

            PlayerNetSpawner.SpawnedPlayers = new List<Custom2DController> { hero };
            EnemiesManager.MyInstance.UpdatePlayerListAndFightZones(null);
            EngineHost.StepSeconds(1.2f);

            FightZone[] zones = EnemiesManager.MyInstance.GetFightZonePerCategory(EnemySizeType.average);
            FightZone right = System.Array.Find(zones, z => z.associedPlayerController == hero && z.targetDirection == 1);
            FightZone left = System.Array.Find(zones, z => z.associedPlayerController == hero && z.targetDirection == -1);
            Assert.InRange(right.position.x, 12.5f, 13.5f);
            Assert.False(right.enabled, "a wall closes that side");
            Assert.InRange(left.position.x, 6.5f, 7.5f);
            Assert.True(left.enabled);
            Assert.All(zones, z => Assert.True(z.associedPlayerController == hero || !z.enabled));
        }
    }
}
