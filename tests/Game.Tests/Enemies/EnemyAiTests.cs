/*
 * These tests run enemy behaviour end to end in a built scene. A ground enemy chases, bites and
 * drops a lume. An EnemySpawnerTrigger closes an arena and releases waves in order, with spawns
 * spaced in seconds. An AdditionalStates entry replaces a state that the ground machine registers
 * under the same tag. A flying enemy gets its drag back and turns upright after a dash attack.
 * Every spawner test builds its waves with the Wave helper, and each enemy counted with
 * FindObjectsOfType comes from those waves.
 */
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class EnemyAiTests : EnemyTestsBase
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
            // The player is 8 units to the right of the enemy, well inside the 12-unit visibility
            // set below.
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(8f, 0f));
            EngineHost.Step(1);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            EnemiesManager.MyInstance.enemySizeCategory[0].rangeX = 1.5f;
            EnemyBuilder.LumeFx();
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            enemy.maxDistanceVisibility = 12f;
            // A very high run speed makes one second enough for the enemy to pass x = 1.
            enemy.runSpeed = 100f;
            EnemyBuilder.MeleeAttack(enemy, 2f);
            enemy.gameObject.SetActive(true);

            EngineHost.StepSeconds(1f);
            Assert.True(enemy.stateMachine.IsStateActive("GoToTarget"));
            Assert.True(enemy.transform.position.x > 1f, "walks toward the player");

            float life = player.HealthManager.CurrentLife;
            // The loop polls in 0.1 s steps, for at most 5 s, until the player's life first
            // changes, so the assertion sees exactly one bite.
            for (int i = 0; i < 50 && player.HealthManager.CurrentLife == life; i++)
            {
                EngineHost.StepSeconds(0.1f);
            }
            // One bite costs the attack's damage value of 2.
            Assert.Equal(life - 2f, player.HealthManager.CurrentLife);

            // The damage equals the full life of 10, so the enemy is dead at once, without a step.
            enemy.HealthManager.ApplyDamage(10f, player.gameObject);
            Assert.True(enemy.stateMachine.IsStateActive("Dead"));
            CheckPointLumeOnEnable lume = Object.FindObjectOfType<CheckPointLumeOnEnable>();
            Assert.NotNull(lume);
            // The lume registered by LumeFx appears where the enemy died, within 0.01 on x.
            Assert.True(Mathf.Abs(lume.transform.position.x - enemy.transform.position.x) < 0.01f);
            EngineHost.StepSeconds(1.5f);
            // Unity's == null is true for a destroyed object, so either a destroyed or a
            // deactivated body passes.
            Assert.True(enemy == null || !enemy.gameObject.activeInHierarchy, "the body is gone");
        }

        // A player walking into the arena trigger closes the arena and starts the waves; each wave
        // comes when the enemies of the one before are gone, and after the last the arena opens.
        [Fact]
        public void SpawnerTriggerRunsItsWavesOneAfterTheOther()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController prefab = EnemyBuilder.GroundEnemyPrefab("Grunt");
            GameObject origin = new GameObject("origin");
            origin.transform.position = new Vector3(5f, 0f, 0f);
            BoxCollider2D wall = new GameObject("wall").AddComponent<BoxCollider2D>();

            GameObject arena = new GameObject("arena");
            arena.SetActive(false);
            // The zone covers x -2 to 2 and y 0 to 2.
            arena.transform.position = new Vector3(0f, 1f, 0f);
            BoxCollider2D zone = arena.AddComponent<BoxCollider2D>();
            zone.isTrigger = true;
            zone.size = new Vector2(4f, 2f);
            EnemySpawnerTrigger spawner = EnemyBuilder.Add<EnemySpawnerTrigger>(arena);
            spawner.collidersToEnable = new Collider2D[] { wall };
            spawner.waves = new Wave[] { Wave(origin.transform, prefab.gameObject, 1), Wave(origin.transform, prefab.gameObject, 2) };
            arena.SetActive(true);
            EngineHost.Step(2);
            // The wall stays off until spawning begins.
            Assert.False(wall.enabled);

            GameObject player = new GameObject("player");
            player.layer = LayerMask.NameToLayer("Player");
            // At x = -10 the player is outside the zone, so no wave starts.
            player.transform.position = new Vector3(-10f, 1f, 0f);
            // A Rigidbody2D on one side is what lets the player's collider register trigger
            // contacts.
            player.AddComponent<Rigidbody2D>().isKinematic = true;
            player.AddComponent<BoxCollider2D>();
            EngineHost.Step(2);
            Assert.Empty(Object.FindObjectsOfType<AI2DController>());
            player.transform.position = new Vector3(0f, 1f, 0f);
            EngineHost.StepSeconds(0.5f);

            Assert.True(wall.enabled, "the arena closes");
            AI2DController[] first = Object.FindObjectsOfType<AI2DController>();
            Assert.Single(first);
            EngineHost.StepSeconds(0.5f);
            // Another 0.5 s still shows one enemy: the second wave waits while the first wave's
            // enemy lives.
            Assert.Single(Object.FindObjectsOfType<AI2DController>());

            first[0].HealthManager.ApplyDamage(100f, player);
            EngineHost.StepSeconds(1f);
            // Dead bodies can linger, so only living enemies are counted as the second wave.
            AI2DController[] second = System.Array.FindAll(Object.FindObjectsOfType<AI2DController>(), e => !e.IsDead);
            Assert.Equal(2, second.Length);

            foreach (AI2DController enemy in second)
            {
                enemy.HealthManager.ApplyDamage(100f, player);
            }
            EngineHost.StepSeconds(1f);
            Assert.False(wall.enabled, "the arena opens after the last wave");
            Assert.False(spawner.enabled);
        }

        // A wave's spawns are a set number of seconds apart, whatever the frame rate (here 60
        // frames a second against 50 physics steps).
        [Fact]
        public void SpawnerTriggerSpacesItsSpawnsBySeconds()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController prefab = EnemyBuilder.GroundEnemyPrefab("Grunt");
            GameObject origin = new GameObject("origin");
            origin.transform.position = new Vector3(5f, 0f, 0f);
            GameObject arena = new GameObject("arena");
            arena.SetActive(false);
            EnemySpawnerTrigger spawner = EnemyBuilder.Add<EnemySpawnerTrigger>(arena);
            // An empty array means there is no wall to toggle.
            spawner.collidersToEnable = new Collider2D[0];
            spawner.waves = new Wave[] { Wave(origin.transform, prefab.gameObject, 1) };
            // This replaces the helper's 0.1 s spacing with 1 s.
            spawner.waves[0].enemiesToSpawn[0].timeBetweenEachSpawn = 1f;
            arena.SetActive(true);
            EngineHost.Step(2);

            // Spawning is started directly rather than through a player entering the trigger.
            spawner.StartSpawning();
            EngineHost.StepSeconds(0.9f);
            Assert.Empty(Object.FindObjectsOfType<AI2DController>());
            EngineHost.StepSeconds(0.2f);
            // Nothing at 0.9 s and one enemy at 1.1 s: the first spawn also waits the full second.
            Assert.Single(Object.FindObjectsOfType<AI2DController>());
        }

        // A state the prefab adds through AdditionalStates under a name the machine already uses
        // takes the place of the machine's own state there.
        [Fact]
        public void AdditionalStateReplacesTheStateRegisteredUnderItsTags()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController enemy = EnemyBuilder.GroundEnemy("enemy", Vector3.zero, 10f);
            SimpleGoToPlayerStateHolder holder = EnemyBuilder.Add<SimpleGoToPlayerStateHolder>(enemy.gameObject);
            holder.parentTag = "FightGeneral";
            holder.myTag = "FightGoNearPlayer";
            holder.additionnalTags = new string[] { "AfterAttack" };
            EnemyBuilder.Add<AdditionalStates>(enemy.gameObject).allNewStates = new StateHolder[] { holder };
            enemy.gameObject.SetActive(true);
            EngineHost.Step(2);

            EnemyGroundStateMachine machine = enemy.GetComponent<EnemyGroundStateMachine>();
            Assert.Same(holder.state, machine.GetState("AfterAttack"));
            // The machine's own go-near-player state is no longer a child of FightGeneral.
            Assert.DoesNotContain(machine.goNearPlayer, machine.GetState("FightGeneral").Childstates);
        }

        // A flying enemy's dash attack slows it with a strong drag while it lasts; once the attack
        // is over the body has its own drag back, a drag of zero too, and turns back upright over
        // 1/rotationSpeed seconds, a turn of more than one second too.
        [Fact]
        public void FlyingEnemyGetsItsDragBackAndTurnsUprightAfterItsDashAttack()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            new GameObject("routines").AddComponent<FixedUpdateRoutine>();
            AI2DController bug = EnemyBuilder.GroundEnemy<EnemyFlyingStateMachine>("bug", Vector3.zero, 10f);
            EnemyBuilder.MeleeAttack(bug, 1f);
            bug.GetComponent<EnemyFight>().attackSets[0].type = EnemyAttackSetType.SpecialAttack;
            bug.gameObject.SetActive(true);
            EngineHost.Step(2);
            // Another enemy is added to playersList so the dash has a target.
            EnemiesManager.MyInstance.playersList.Add(EnemyBuilder.GroundEnemy("target", new Vector3(6f, 0f, 0f)));
            // Setting the body's own drag to 0 checks that a zero drag is also restored.
            bug.RigidB2D.drag = 0f;
            // 1 / 0.4 = 2.5 s to turn upright, so the 3 s stepped below is enough.
            bug.GetComponent<EnemyFlyingStateMachine>().specialAttack.rotationSpeed = 0.4f;

            bug.stateMachine.TransitionTo("Attack", new AttackStateParam { attackIndex = -1, attackSetIndex = 5, randomChoose = true });
            Assert.True(bug.stateMachine.IsStateActive("Attack"));
            Assert.Equal(10f, bug.RigidB2D.drag);
            // The bug is tilted 90° so the turn back to upright can be observed.
            bug.SetRotation(90f);
            bug.stateMachine.TransitionTo("AfterAttack");
            Assert.Equal(0f, bug.RigidB2D.drag);
            EngineHost.StepSeconds(3f);
            // The angle to upright must be 0 to one decimal place.
            Assert.Equal(0f, Mathf.DeltaAngle(0f, bug.RigidB2D.rotation), 1);
        }

        /// <summary>
        /// Builds a wave at `origin` with a single spawn entry of `count` copies of `enemy`, 0.1 s
        /// apart. Filled gives its arrays and strings the empty values that deserialisation would.
        /// </summary>
        private static Wave Wave(Transform origin, GameObject enemy, int count)
        {
            EnemySpawn spawn = EnemyBuilder.Filled(new EnemySpawn());
            spawn.enemyPrefab = enemy;
            spawn.number = count;
            spawn.timeBetweenEachSpawn = 0.1f;
            Wave wave = EnemyBuilder.Filled(new Wave());
            wave.spawnOrigin = origin;
            wave.enemiesToSpawn = new EnemySpawn[] { spawn };
            return wave;
        }
    }
}
