using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Rewired;
using UnityEngine;
using Xunit;
using Enemies;

namespace Players
{
    // Job 19 (allies): while a player drives an enemy, the level's SetEnemiesAllies action turns the
    // enemies that can become allies into followers of the first player's slot (the driven body,
    // once the spawner's refresh has put it there), and they run after it.
    public class AllyTests : EnemyTestsBase
    {
        [Fact]
        public void SetEnemiesAlliesMakesAnEnemyRunAfterThePlayerDrivenBody()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            EnemyBuilder.CameraRig();
            PlayerControllerCustom player = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            AI2DController husk = EnemyBuilder.ControllableEnemy("husk", new Vector3(1.5f, 0f, 0f));
            husk.gameObject.SetActive(true);
            AI2DController wolf = EnemyBuilder.GroundEnemy("wolf", new Vector3(-60f, 0f, 0f));
            wolf.canBecomeAlly = true;
            wolf.runSpeed = 100f;
            wolf.maxDistanceVisibility = 0f;
            wolf.gameObject.SetActive(true);
            EngineHost.Step(2);
            husk.stateMachine.ForceStart("WaitForControl");
            husk.stateMachine.ResetStateMachine();
            EngineHost.StepSeconds(0.3f);
            ReInput.HostPress(0, "Grab");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Grab");
            for (int i = 0; i < 60 && !husk.stateMachine.IsStateActive("NormalMovement"); i++)
            {
                EngineHost.StepSeconds(0.1f);
            }
            // The spawner's periodic refresh puts the driven body in the player's slot.
            EngineHost.StepSeconds(2.5f);
            Assert.True(husk.GetIsControlled());
            Assert.Same(husk, PlayerNetSpawner.SpawnedPlayers[0]);

            GameObject level = new GameObject("levelGraph");
            PlayMakerFSM fsm = level.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Allies", new SetEnemiesAllies());
            fsm.Fsm.AddTransition("Idle", "ALLIES", "Allies");
            fsm.Fsm.AddTransition("Allies", "FINISHED", "Idle");
            EngineHost.Step(1);
            fsm.SendEvent("ALLIES");
            EngineHost.Step(1);
            Assert.True(wolf.GetIsAlly());
            Assert.Same(husk, wolf.GetAllyToFollow());

            float x = wolf.transform.position.x;
            EngineHost.StepSeconds(1.5f);
            Assert.True(wolf.stateMachine.IsStateActive("FollowAlly"));
            Assert.True(wolf.transform.position.x > x + 1f, "the ally runs towards the player");
        }
    }
}
