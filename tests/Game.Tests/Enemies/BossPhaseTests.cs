using UnityEngine;
using Xunit;

namespace Enemies
{
    public class BossPhaseTests : EnemyTestsBase
    {
        // A reconstructing boss whose one slot, a head bone, takes a head piece.
        static AI2DController BossWithAHeadBone(out Transform head)
        {
            AI2DController boss = EnemyBuilder.GroundEnemy<EnemyGroundStateMachine_Boss_HV>("boss", Vector3.zero, 20f);
            EnemyGroundStateMachine_Boss_HV machine = boss.GetComponent<EnemyGroundStateMachine_Boss_HV>();
            head = new GameObject("headBone").transform;
            head.SetParent(boss.graphics.transform, false);
            head.localPosition = new Vector3(0f, 2f, 0f);
            EnemyReconstruction.SpineBoneTargetType slot = EnemyBuilder.Filled(new EnemyReconstruction.SpineBoneTargetType());
            slot.bone = head;
            slot.typeOfItems = ReconstructionItem.ReconstructionObjectType.Head;
            machine.enemyReconstruction.spineBonesAndTargetType = new[] { slot };
            return boss;
        }

        // The reconstructing boss builds itself first: its pieces lying in the arena fly to its
        // bones, and it fights once all are in place. Hurt to zero it falls apart
        // (its "Dead" is the deconstruction): the pieces drop off, and after the delay the boss
        // is replaced by the next form its prefab names.
        [Fact]
        public void ReconstructingBossBuildsItselfFightsAndFallsApartIntoItsNextForm()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController nextForm = EnemyBuilder.GroundEnemyPrefab("Grunt");
            AI2DController boss = BossWithAHeadBone(out Transform head);
            EnemyGroundStateMachine_Boss_HV machine = boss.GetComponent<EnemyGroundStateMachine_Boss_HV>();
            machine.enemyDeconstruction.delayBeforeReconstruction = 1f;
            machine.enemyDeconstruction.newObjectToContruct = nextForm.gameObject;
            ReconstructionItem piece = Piece(new Vector3(-4f, 0f, 0f));
            EngineHost.Step(1);
            boss.gameObject.SetActive(true);
            EngineHost.Step(3);

            Assert.True(machine.IsStateActive("EnemyReconstruction"));
            Assert.Same(head, piece.target);

            EngineHost.StepSeconds(1.5f);
            Assert.Same(head, piece.transform.parent);
            Assert.False(machine.IsStateActive("EnemyReconstruction"));
            Assert.True(machine.IsStateActive("NormalMoveState"));
            Assert.True(boss.Fight.CanReceiveDamages);

            boss.HealthManager.ApplyDamage(20f, null);
            EngineHost.Step(2);
            Assert.True(machine.IsStateActive("Dead"));
            Assert.Null(piece.transform.parent);
            Assert.Null(piece.target);
            Assert.DoesNotContain(Object.FindObjectsOfType<AI2DController>(), c => c.name.StartsWith("Grunt"));

            EngineHost.StepSeconds(1.2f);
            Assert.True(boss == null, "the fallen boss is gone");
            Assert.Contains(Object.FindObjectsOfType<AI2DController>(), c => c.name.StartsWith("Grunt"));
        }

        // The big bug closes on a player, then charges its special attack and spits its eggs (the
        // exit clip's event); when hurt it plays its eggs-hit reaction, and at zero life it dies.
        [Fact]
        public void BigBugChargesAndSpitsEggsAtThePlayerAndDiesAtZeroLife()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            // The level's camera stands back from the play plane, so the bug is seen (its
            // animator is only sampled while it is on screen).
            EnemyBuilder.CameraRig(45f);
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(6f, 0f));
            EngineHost.Step(1);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            EnemiesManager.MyInstance.enemySizeCategory[0].rangeX = 1.5f;
            AI2DController bug = EnemyBuilder.GroundEnemy<EnemyBigBugStateMachine>("bigBug", Vector3.zero, 30f);
            EnemyBigBugStateMachine machine = bug.GetComponent<EnemyBigBugStateMachine>();
            bug.maxDistanceVisibility = 12f;
            bug.runSpeed = 100f;
            EnemyBuilder.AnimDataLoaded(bug, "TestBigBug");
            EnemyBuilder.MeleeAttack(bug, 1f);
            GameObject egg = EngineHost.CreatePrefab("Egg");
            egg.AddComponent<Rigidbody2D>().gravityScale = 0f;
            machine.specialAttack.ProjectileToSpawn = EnemyBuilder.Filled(new BundleReference());
            machine.specialAttack.ProjectileToSpawn.prefab = egg;
            EnemyBigBugSpecialAttackState.BoneToSpawnAndTrajectory mouth = new EnemyBigBugSpecialAttackState.BoneToSpawnAndTrajectory();
            mouth.boneName = "Bone_Mouth";
            mouth.direction = new Vector2(1f, 1f);
            mouth.toSpawnCount = 3;
            machine.specialAttack.bonesToSpawnOn = new[] { mouth };
            RuntimeAnimatorController animations = bug.graphics.GetComponent<Animator>().runtimeAnimatorController;
            animations.AddState("EnterLoopAttack", 0.5f, false, "Attack");
            animations.AddState("LoopAttackLoop", 0.5f, true, "Attack");
            AnimatorStateDefinition spit = animations.AddState("ExitLoopAttack", 0.5f, false, "Attack");
            spit.clip = new AnimationClip("ExitLoopAttack", 0.5f);
            spit.clip.events = new AnimationEvent[] { new AnimationEvent { time = 0.1f, functionName = "SpawnProjectiles" } };
            animations.AddExitTransition("EnterLoopAttack", "LoopAttackLoop");
            animations.AddExitTransition("ExitLoopAttack", "Idle");
            animations.AddParameter("EggsHit", AnimatorControllerParameterType.Trigger);
            bug.gameObject.SetActive(true);

            bool charged = false;
            for (int i = 0; i < 60 && !charged; i++)
            {
                EngineHost.StepSeconds(0.1f);
                charged = machine.IsStateActive("SpecialAttack");
            }
            Assert.True(charged, "the bug goes into its special attack");
            for (int i = 0; i < 30 && machine.IsStateActive("SpecialAttack"); i++)
            {
                EngineHost.StepSeconds(0.1f);
            }
            Assert.False(machine.IsStateActive("SpecialAttack"));
            Assert.True(machine.IsStateActive("FightGeneral"));
            Assert.Equal(3, System.Array.FindAll(Object.FindObjectsOfType<Rigidbody2D>(), b => b.name.StartsWith("Egg")).Length);

            GameObject spikes = new GameObject("spikes");
            spikes.SetActive(false);
            spikes.transform.position = bug.transform.position;
            BoxCollider2D spikeBox = spikes.AddComponent<BoxCollider2D>();
            spikeBox.isTrigger = true;
            spikeBox.size = new Vector2(2f, 0.5f);
            DamageTrigger trap = EnemyBuilder.Add<DamageTrigger>(spikes);
            trap.layers = 1 << bug.gameObject.layer;
            trap.damage = 10f;
            trap.cooldown = 10f;
            spikes.SetActive(true);
            EngineHost.Step(3);
            Assert.Equal(20f, bug.HealthManager.CurrentLife);
            Assert.True(bug.Animator.GetBool("EggsHit"));
            bug.HealthManager.ApplyDamage(20f, player.gameObject);
            EngineHost.Step(2);
            Assert.True(machine.IsStateActive("Dead"));
            Assert.True(bug.IsDead);
        }

        // A lava monster taken from the pool swims to the target it is given. A hit stops it for
        // its hit pause (hitForceDuration x noMovementAfterHitRatio), then it swims on; the hit
        // that takes its life to zero kills it: it drops its checkpoint lume and goes back to
        // the pool.
        [Fact]
        public void LavaMonsterSwimsToItsTargetStopsWhenHitAndDiesAtZeroLife()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            EnemyBuilder.LumeFx();
            GameObject goal = new GameObject("goal");
            goal.transform.position = new Vector3(30f, 5f, 0f);
            LavaMonsterBehavior prefab = LavaMonsterPrefab();
            prefab.target = goal.transform;
            LavaMonsterBehavior monster = PrefabPool.Instantiate(prefab.gameObject, new Vector3(0f, 5f, 0f), Quaternion.identity).GetComponent<LavaMonsterBehavior>();
            EngineHost.StepSeconds(0.5f);
            Assert.True(monster.transform.position.x > 0.5f, "swims toward its target");

            DamageTrigger spikes = Spikes(monster.transform.position, monster.gameObject.layer);
            EngineHost.Step(3);
            Assert.Equal(3f, monster.HealthManager.CurrentLife);
            float x = monster.transform.position.x;
            EngineHost.StepSeconds(0.6f);
            Assert.Equal(x, monster.transform.position.x, 1);
            EngineHost.StepSeconds(1.2f);
            Assert.True(monster.transform.position.x > x + 0.5f, "swims on after its hit pause");

            spikes.transform.position = monster.transform.position;
            spikes.cooldown = 0f;
            spikes.gameObject.SetActive(false);
            spikes.gameObject.SetActive(true);
            EngineHost.Step(3);
            Assert.True(monster.IsDead);
            Assert.False(monster.gameObject.activeSelf, "released to the pool");
            Assert.NotNull(Object.FindObjectOfType<CheckPointLumeOnEnable>());
        }

        // The lava monster's prefab: a weightless body with its collider, life, fight component
        // and behaviour (one skin; size and speed kept as authored), its art on a child.
        private static LavaMonsterBehavior LavaMonsterPrefab()
        {
            GameObject root = EngineHost.CreatePrefab("LavaMonster");
            root.layer = LayerMask.NameToLayer("Enemy");
            root.AddComponent<Rigidbody2D>().gravityScale = 0f;
            CircleCollider2D body = root.AddComponent<CircleCollider2D>();
            body.radius = 0.5f;
            body.isTrigger = true;
            GameObject graphics = new GameObject("graphics");
            graphics.transform.SetParent(root.transform, false);
            graphics.AddComponent<Animator>().runtimeAnimatorController = EnemyBuilder.EnemyAnimator();
            EnemyBuilder.Add<HealthManager>(root).maxLife = 6f;
            EnemyBuilder.Add<LavaMonsterFight>(root);
            LavaMonsterBehavior lava = EnemyBuilder.Add<LavaMonsterBehavior>(root);
            lava.myCollider = body;
            lava.graphics = graphics;
            lava.skinProbability = new[] { EnemyBuilder.Filled(new LavaMonsterBehavior.SkinProbability()) };
            lava.skinProbability[0].probability = 1f;
            lava.minScaleChange = lava.maxScaleChange = 1f;
            lava.minSpeedChange = lava.maxSpeedChange = 1f;
            lava.maxVisibility = 50f;
            lava.hitForceDuration = 0.2f;
            lava.noMovementAfterHitRatio = 4f;
            return lava;
        }

        private static DamageTrigger Spikes(Vector3 position, int targetLayer)
        {
            GameObject spikes = new GameObject("spikes");
            spikes.SetActive(false);
            spikes.transform.position = position;
            BoxCollider2D box = spikes.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(2f, 2f);
            DamageTrigger trap = EnemyBuilder.Add<DamageTrigger>(spikes);
            trap.layers = 1 << targetLayer;
            trap.damage = 3f;
            trap.cooldown = 10f;
            spikes.SetActive(true);
            return trap;
        }

        // A piece of the boss as it lies in the arena: a body that the pull of GoToTargetObject
        // carries to the bone it is given, kept once there.
        private static ReconstructionItem Piece(Vector3 position)
        {
            GameObject go = new GameObject("helmet");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<CircleCollider2D>().radius = 0.3f;
            GoToTargetObject pull = EnemyBuilder.Add<GoToTargetObject>(go);
            pull.shouldDestroy = false;
            pull.autoActivateAfter = 0.5f;
            ReconstructionItem item = EnemyBuilder.Add<ReconstructionItem>(go);
            item.type = ReconstructionItem.ReconstructionObjectType.Head;
            item.speed = 5f;
            go.SetActive(true);
            return item;
        }

        // A piece with no pull of its own that already lies by its bone snaps in place, so the
        // boss still builds itself, and lets the piece go when it falls apart.
        [Fact]
        public void APieceWithNoPullLyingByItsBoneSnapsInAndDropsOffWhenTheBossFallsApart()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController boss = BossWithAHeadBone(out Transform head);
            EnemyGroundStateMachine_Boss_HV machine = boss.GetComponent<EnemyGroundStateMachine_Boss_HV>();
            GameObject go = new GameObject("helmet");
            go.SetActive(false);
            go.transform.position = new Vector3(1f, 2f, 0f);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<CircleCollider2D>().radius = 0.3f;
            ReconstructionItem piece = EnemyBuilder.Add<ReconstructionItem>(go);
            piece.type = ReconstructionItem.ReconstructionObjectType.Head;
            go.SetActive(true);
            EngineHost.Step(1);
            boss.gameObject.SetActive(true);
            EngineHost.StepSeconds(1f);

            Assert.Same(head, piece.transform.parent);
            Assert.True(machine.IsStateActive("NormalMoveState"));

            boss.HealthManager.ApplyDamage(20f, null);
            EngineHost.Step(2);
            Assert.True(machine.IsStateActive("Dead"));
            Assert.Null(piece.transform.parent);
            Assert.Null(piece.target);
        }
    }
}
