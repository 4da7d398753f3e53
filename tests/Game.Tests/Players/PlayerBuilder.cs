#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using UnityEngine;

namespace Players
{
    // Builds in code what the player prefab and a level would hold for these tests: a player root with
    // its controller, state machine, input, health and fight, a ground check, wall checks, a physics
    // collider and a damage receiver; a ground box; and the level singletons that the controller reads.
    static class PlayerBuilder
    {
        /// <summary>
        /// Looked up by name on each read. Ground, Wall, the controller and the ground and wall
        /// check masks all use it, the masks as 1 &lt;&lt; GroundLayer.
        /// </summary>
        public static int GroundLayer { get { return LayerMask.NameToLayer("Ground"); } }

        // A flat ground box whose top is at y = top.
        public static GameObject Ground(float top = 0f, float width = 200f, float x = 0f)
        {
            GameObject g = new GameObject("Ground");
            g.layer = GroundLayer;
            // The box is 2 tall and centered 1 below top, so its upper face lies exactly at top:
            // Ground(0) spans y -2 to 0 and x -100 to 100.
            g.transform.position = new Vector3(x, top - 1f, 0f);
            BoxCollider2D box = g.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, 2f);
            return g;
        }

        // A wall box from the ground up at x (its left side).
        public static GameObject Wall(float left, float height = 40f, float bottom = 0f)
        {
            GameObject g = new GameObject("Wall");
            g.layer = GroundLayer;
            // Two wide with its center at left + 1, so the left face is at left, and centered at
            // bottom + height / 2, so it rises from bottom: Wall(2.5) spans x 2.5 to 4.5 and y 0
            // to 40.
            g.transform.position = new Vector3(left + 1f, bottom + height / 2f, 0f);
            BoxCollider2D box = g.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2f, height);
            return g;
        }

        // The level singletons a player reads each frame.
        // heroes: the player prefabs the spawner offers (defaultPlayers), in order.
        public static PlayerNetSpawner Level(params GameObject[] heroes)
        {
            GlobalParam.LoadAll();
            // analyticsStarted is static, so the init runs once per test process, not once per
            // level.
            if (!analyticsStarted)
            {
                // What the player start runs once ([RuntimeInitializeOnLoadMethod]).
                analyticsStarted = true;
                AnalyticsWrapper.Init();
            }
            // The game's statics outlive the engine reset: a new map starts without the last one's
            // checkpoints, players or save.
            global::CheckPoint.ReInit();
            PauseManager.IsPaused = false;
            PlayerNetSpawner.canSpawnPlayer = true;
            // Clears SaveManager's private static field by reflection. The name is matched as a
            // string, so renaming the field makes GetField return null here.
            typeof(SaveManager).GetField("allSavedData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            GameObject loaderHolder = new GameObject("sceneloader");
            loaderHolder.SetActive(false);
            ScenesLoader loader = loaderHolder.AddComponent<ScenesLoader>();
            // The holder is never activated, so the engine never runs Awake; it is called directly
            // and the loader is then marked loaded.
            loader.Awake();
            loader.loaded = true;
            // These statics survive between tests, so each is set again here: offline, normal
            // spawning running, no hardware controller.
            PlayerNetSpawner.isOnline = false;
            PlayerNetSpawner.normalSpawningBehaviorRunning = true;
            PlayerNetSpawner.hardwareController = null;
            GameObject holder = new GameObject("PlayerNetSpawner");
            // The spawner stays inactive until the end of this method, so its startup code runs
            // only after defaultPlayers and the managers exist; MyInstance is set by hand before
            // that.
            holder.SetActive(false);
            PlayerNetSpawner spawner = holder.AddComponent<PlayerNetSpawner>();
            PlayerNetSpawner.MyInstance = spawner;
            FillSerialized(spawner, 0);
            // One entry per hero in argument order, each with index equal to its position; with no
            // heroes the array is empty.
            spawner.defaultPlayers = new PlayerAndPrefabs[heroes.Length];
            for (int i = 0; i < heroes.Length; i++)
            {
                PlayerAndPrefabs hero = new PlayerAndPrefabs();
                FillSerialized(hero, 1);
                hero.Name = heroes[i].name;
                hero.index = i;
                // The adventure hero is its prefab list's Monkey sub-type (the hardware slots' default).
                PlayerAndPrefabs.PlayerPrefab normal = new PlayerAndPrefabs.PlayerPrefab();
                normal.subType = PlayerSubType.Monkey;
                normal.prefab = heroes[i];
                hero.prefabs = new PlayerAndPrefabs.PlayerPrefab[] { normal };
                // Writes the position into the prefab itself, so two heroes given to one Level get
                // IDs 0 and 1.
                heroes[i].GetComponent<PlayerControllerCustom>().uniquePlayerPrefabID = i;
                spawner.defaultPlayers[i] = hero;
            }
            GameObject managers = new GameObject("GameplayManager");
            // Every manager goes on one inactive holder, so none starts before its fields are set.
            managers.SetActive(false);
            managers.AddComponent<Magic.Helpers.EventManager>();
            GlobalGameplayManager manager = managers.AddComponent<GlobalGameplayManager>();
            GameObject rules = new GameObject("SpecialRules");
            rules.transform.parent = managers.transform;
            manager.specialRules = rules.AddComponent<SpecialRules>();
            GameObject adventure = new GameObject("AdventureBehavior");
            adventure.transform.parent = managers.transform;
            adventure.AddComponent<AdventureBehavior>();
            // The HUD: one panel per hero, each of its parts an object of its own.
            PlayerUI hud = managers.AddComponent<PlayerUI>();
            // At least four panels, even for one hero; five heroes get five.
            hud.playerUIData = new PlayerUIData[Math.Max(4, heroes.Length)];
            for (int i = 0; i < hud.playerUIData.Length; i++)
            {
                PlayerUIData panel = new PlayerUIData();
                FillSerialized(panel, 1);
                // Panels are spaced 5 apart from x = -10 at y = 20: panel 0 at -10, panel 3 at 5.
                GameObject panelGo = Child(managers, "PlayerPanel" + i, new Vector2(-10f + 5f * i, 20f));
                // Only public fields still null after FillSerialized are given parts. Strings are
                // already empty and arrays are already created, so the null check skips them.
                foreach (FieldInfo f in typeof(PlayerUIData).GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.GetValue(panel) != null)
                    {
                        continue;
                    }
                    // A GameObject field gets a new child named after the field. A concrete
                    // component field gets the component found on that child or a new one added to
                    // it. Abstract component types stay null.
                    if (f.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
                    {
                        GameObject part = Child(panelGo, f.Name, Vector2.zero);
                        // Because the RectTransform is added first, a Transform or RectTransform
                        // field receives that RectTransform through GetComponent.
                        part.AddComponent<RectTransform>();
                        f.SetValue(panel, f.FieldType == typeof(GameObject) ? (object)part : (part.GetComponent(f.FieldType) ?? part.AddComponent(f.FieldType)));
                    }
                }
                hud.playerUIData[i] = panel;
            }
            managers.AddComponent<GlobalAbilitySet>();
            // These components only need their null collections and nested settings filled before
            // activation.
            FillSerialized(managers.AddComponent<PvPBehavior>(), 0);
            FillSerialized(managers.AddComponent<ObjectCurveMover>(), 0);
            FillSerialized(managers.AddComponent<ShakeCam>(), 0);
            FillSerialized(managers.AddComponent<Vibration>(), 0);
            managers.AddComponent<AchievementManager>();
            managers.AddComponent<TargetObjectsManager>();
            managers.AddComponent<BonusManager>();
            FillSerialized(managers.AddComponent<PlayerOverrideAnimationManager>(), 0);
            EnemiesManager enemies = managers.AddComponent<EnemiesManager>();
            FillSerialized(enemies, 0);
            // A single size category, its own fields filled one level deep.
            EnemySizeCategory size = new EnemySizeCategory();
            FillSerialized(size, 1);
            enemies.enemySizeCategory = new EnemySizeCategory[] { size };
            // Managers become active before the spawner, so they exist when the spawner's startup
            // code runs.
            managers.SetActive(true);
            holder.SetActive(true);
            return spawner;
        }

        // A level with ground and one hero standing at x = 0, spawned as the map's first player, whose
        // power bar doesn't refill by itself; half a second later, a ground enemy (10 life) 2 to its right.
        public static PlayerControllerCustom HeroBeforeEnemy(out AI2DController enemy)
        {
            // Unlike SpawnOnGround, this doesn't reset the world itself.
            GameObject hero = PlayerPrefab();
            Level(hero);
            Ground(0f);
            PlayerControllerCustom pc = Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            // Set after the hero has spawned and settled.
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            // With regeneration at zero, the power bar keeps whatever the test's actions leave in
            // it.
            pc.FightP.powerUpRegenRessourcePerSecond = 0f;
            // The enemy's feet are at (2, 0), on the ground top, with 10 life.
            enemy = Enemy(new Vector2(2f, 0f), 10f);
            EngineHost.StepSeconds(0.5f);
            return pc;
        }

        /// <summary>
        /// The name each CustomAnimator built by PlayerPrefab uses and under which
        /// SkeletonDataLoaded registers its data.
        /// </summary>
        const string SkeletonDataName = "TestHero";

        // The hero's baked animation data as its "anim_data" bundle load leaves it in the shared
        // table (no frames: the stand-in draws nothing), so its CustomAnimator finishes its init.
        static void SkeletonDataLoaded()
        {
            // The entry is created only when absent, so all prefabs share one entry. Its initial
            // mesh is replaced by an empty one on every call.
            int code = SkeletonDataName.GetHashCode();
            if (!CustomAnimator.AllAnimators.allAnimators.ContainsKey(code))
            {
                CustomAnimator.AllAnimators.allAnimators[code] = new CustomAnimator.AllAnimatorData();
            }
            CustomAnimator.AllAnimators.allAnimators[code].initialMesh = new Mesh();
            // The name is added to the loading set only once, however many prefabs are built.
            if (!CustomAnimator.AllAnimators.skeletonDataAssetLoading.Contains(SkeletonDataName))
            {
                CustomAnimator.AllAnimators.skeletonDataAssetLoading.Add(SkeletonDataName);
            }
        }

        /// <summary>
        /// prefabCount numbers every prefab made here: players, dead souls and souls share it, so
        /// names such as Player1 and DeadSoul2 never repeat. It is static and never reset.
        /// </summary>
        static int prefabCount;
        static bool analyticsStarted;

        // A player spawned as the game spawns one: a copy of the prefab from the pool, feet at `feet`.
        public static PlayerControllerCustom Player(GameObject prefab, Vector2 feet)
        {
            // The Vector2 becomes a position with z = 0, and the rotation is identity.
            GameObject spawned = PrefabPool.Instantiate(prefab, (Vector3)feet, Quaternion.identity);
            return spawned.GetComponent<PlayerControllerCustom>();
        }

        // The player prefab: what its root and children hold that the controller reads.
        public static GameObject PlayerPrefab(int rewiredPlayer = 0)
        {
            return PlayerPrefab(rewiredPlayer, typeof(PlayerStateMachine));
        }

        // A hero whose PowerUp turns it into a tiger: its transformation manager with the tiger's
        // IN and OUT transitions, and the tiger form (a player object with the tiger's state machine).
        public static GameObject TransformingHeroPrefab()
        {
            // Hero and tiger are both full player prefabs from the same builder, differing only in
            // state machine type.
            GameObject hero = PlayerPrefab(0, typeof(PlayerStateMachine));
            GameObject tiger = PlayerPrefab(0, typeof(PlayerStateMachine_Tiger));
            tiger.GetComponent<PlayerControllerCustom>().isTransformation = true;
            hero.GetComponent<PlayerControllerCustom>().normalPowerUps = false;
            OnSpawnPlayer onSpawn = hero.GetComponent<OnSpawnPlayer>();
            onSpawn.allTransformationGameObjects = new GameObject[] { tiger };
            GameObject manager = onSpawn.transformationGameObject;
            // The form lasts while its power resource lasts: 100 at 50 a second.
            manager.GetComponent<TransformationManager>().ressourceUsePerSecond = 50f;
            manager.GetComponent<TransformationManager>().transitionTypes = new Transformation_Type[]
            {
                Transformation_Type.Tiger_IN, Transformation_Type.Tiger_OUT
            };
            // The transitions are added after the manager was filled at creation, so each is
            // filled here on its own.
            FillSerialized(manager.AddComponent<TransformationTransitionTiger_IN>(), 0);
            FillSerialized(manager.AddComponent<TransformationTransitionTiger_OUT>(), 0);
            return hero;
        }

        // A hero whose PowerUp turns it into another animal form: the form's state machine and its
        // IN and OUT transitions (components of the transformation manager), as for the tiger above.
        public static GameObject TransformingHeroPrefab(Type formStateMachine, Transformation_Type transitionIn, Type transitionInType, Transformation_Type transitionOut, Type transitionOutType)
        {
            // Same steps as the tiger version. transitionInType and transitionOutType must be
            // component types, since AddComponent(Type) adds them.
            GameObject hero = PlayerPrefab(0, typeof(PlayerStateMachine));
            GameObject form = PlayerPrefab(0, formStateMachine);
            form.GetComponent<PlayerControllerCustom>().isTransformation = true;
            hero.GetComponent<PlayerControllerCustom>().normalPowerUps = false;
            OnSpawnPlayer onSpawn = hero.GetComponent<OnSpawnPlayer>();
            onSpawn.allTransformationGameObjects = new GameObject[] { form };
            GameObject manager = onSpawn.transformationGameObject;
            manager.GetComponent<TransformationManager>().ressourceUsePerSecond = 50f;
            manager.GetComponent<TransformationManager>().transitionTypes = new Transformation_Type[] { transitionIn, transitionOut };
            FillSerialized(manager.AddComponent(transitionInType), 0);
            FillSerialized(manager.AddComponent(transitionOutType), 0);
            return hero;
        }

        /// <summary>
        /// Builds the children, then the root components, then fills every root component's fields,
        /// then wires references and tuning. Values set afterward, such as jumpValues and
        /// attackSets, replace the empty arrays FillSerialized left.
        /// </summary>
        static GameObject PlayerPrefab(int rewiredPlayer, Type stateMachineType)
        {
            // The counter suffix gives each prefab its own name, starting with Player1.
            GameObject root = EngineHost.CreatePrefab("Player" + (++prefabCount));
            root.layer = LayerMask.NameToLayer("Player");
            root.tag = "Player";

            Rigidbody2D body = root.AddComponent<Rigidbody2D>();
            // Physics2D gravity doesn't act on this body; rotation is frozen and drag 5 slows it.
            body.gravityScale = 0f;
            body.freezeRotation = true;
            body.drag = 5f;

            GameObject graphics = Child(root, "Graphics", Vector2.zero);
            Animator animator = graphics.AddComponent<Animator>();
            animator.runtimeAnimatorController = PlayerAnimatorController();
            graphics.AddComponent<MeshFilter>();
            graphics.AddComponent<MeshRenderer>();
            FillSerialized(graphics.AddComponent<PixelShaderPresets>(), 0);
            graphics.AddComponent<CustomAnimator>().skeletonDataAssetName = SkeletonDataName;
            // Called for every prefab; its presence checks make repeated calls harmless.
            SkeletonDataLoaded();
            AnimationEventsHandler events = graphics.AddComponent<AnimationEventsHandler>();
            events.graphics = graphics.transform;
            // Where the hero's sounds are played from.
            events.eventSound = Child(root, "EventSound", new Vector2(0f, 1f)).transform;

            // A 1 by 2 box centered 1 above the root spans y 0 to 2, so the root's origin is the
            // feet.
            GameObject physic = Child(root, "PhysicCol", new Vector2(0f, 1f));
            physic.layer = root.layer;
            BoxCollider2D capsule = physic.AddComponent<BoxCollider2D>();
            capsule.size = new Vector2(1f, 2f);

            GameObject groundCheck = Child(root, "GroundCheck", Vector2.zero);
            groundCheck.layer = root.layer;
            // A trigger circle of radius 0.3 at the feet, with the ground check masked to the
            // ground layer only.
            CircleCollider2D checkCircle = groundCheck.AddComponent<CircleCollider2D>();
            checkCircle.radius = 0.3f;
            checkCircle.isTrigger = true;
            GroundCheck gc = groundCheck.AddComponent<GroundCheck>();
            gc.layers = 1 << GroundLayer;

            GameObject colliders = Child(root, "Colliders", Vector2.zero);
            // The box that the foes' hits land on.
            GameObject receiver = Child(colliders, "DamageReceiver", new Vector2(0f, 1f));
            receiver.layer = LayerMask.NameToLayer("PlayerDamageReceiver");
            BoxCollider2D receiverBox = receiver.AddComponent<BoxCollider2D>();
            receiverBox.size = new Vector2(1f, 2f);
            receiverBox.isTrigger = true;
            // The checks sit 0.7 to either side at height 1 and are 0.3 wide. The front one spans
            // 0.55 to 0.85, just past the 1-wide body's edge at 0.5.
            WallCheck front = WallCheckChild(root, "WallFront", true, 0.7f);
            WallCheck back = WallCheckChild(root, "WallBack", false, -0.7f);

            PlayerControllerCustom pc = root.AddComponent<PlayerControllerCustom>();
            // stateMachineType must derive from Magic.StateMachine.StateMachine; otherwise the
            // cast throws.
            Magic.StateMachine.StateMachine sm = (Magic.StateMachine.StateMachine)root.AddComponent(stateMachineType);
            InputHandler input = root.AddComponent<InputHandler>();
            root.AddComponent<HealthManager>();
            PlayerFight fight = root.AddComponent<PlayerFight>();
            root.AddComponent<PlayerIA>();
            OnSpawnPlayer onSpawn = root.AddComponent<OnSpawnPlayer>();
            // The transformation object is a separate prefab, not a child, reached through
            // OnSpawnPlayer.
            GameObject transformation = EngineHost.CreatePrefab(root.name + "Transformation");
            FillSerialized(transformation.AddComponent<TransformationManager>(), 0);
            onSpawn.transformationGameObject = transformation;
            // Fills every root component, controller and state machine included, before the
            // assignments below.
            foreach (Component c in root.GetComponents<Component>())
            {
                FillSerialized(c, 0);
            }

            pc.graphics = graphics;
            pc.groundCheck = groundCheck.transform;
            pc.physicCol = physic.transform;
            pc.colliders = colliders;
            pc.damageReceiverCollider = receiverBox;
            pc.inputHandler = input;
            pc.stateMachine = sm;
            pc.isPlayer = true;
            pc.playerIdInputs = rewiredPlayer;
            pc.groundLayer = GroundLayer;
            // Tuning the tests depend on: MovementTests expects more than 3 units of running in
            // one second against the x limit of 10.
            pc.maxRunSpeedX = 10f;
            pc.runSpeed = 200f;
            pc.walkSpeed = 100f;
            pc.maxSpeedY = 30f;
            pc.customGravity = 1f;
            // The normal jump, the air (double) jump and the wall jump.
            pc.jumpValues = new JumpValues[] { Jump("normal", 0f), Jump("double", 0f), Jump("wall", 60f) };
            input.controller = pc;
            // One light attack set with one attack, and the hitbox in front that its clip switches on.
            PlayerAttack attack = new PlayerAttack();
            // Attack and set are filled one level deep first, so their other collections aren't
            // null.
            FillSerialized(attack, 1);
            attack.damageValue = 3f;
            attack.duration = 0.4f;
            attack.animatorSpeed = 1f;
            attack.maxAttackDurationRatio = 1f;
            PlayerAttacksSet set = new PlayerAttacksSet();
            FillSerialized(set, 1);
            set.Name = "Normal";
            set.attacks = new PlayerAttack[] { attack };
            fight.attackSets = new PlayerAttacksSet[] { set };
            // The hitbox is 2 by 1.5 at (1.5, 1), spanning x 0.5 to 2.5. It reaches the enemy that
            // HeroBeforeEnemy places 2 away, whose hit box spans 1.5 to 2.5. It starts disabled.
            GameObject attackGo = Child(colliders, "AttackCol", new Vector2(1.5f, 1f));
            attackGo.layer = LayerMask.NameToLayer("PlayerFightCollider");
            BoxCollider2D attackBox = attackGo.AddComponent<BoxCollider2D>();
            attackBox.size = new Vector2(2f, 1.5f);
            attackBox.isTrigger = true;
            attackBox.enabled = false;
            FightCollider attackCol = attackGo.AddComponent<FightCollider>();
            FillSerialized(attackCol, 0);
            // Points back at the player root.
            attackCol.attachedGameObject = root;
            fight.attackColliders.attackCol = attackBox;
            fight.attackColliders.attackColFightCollider = attackCol;
            // Back-references from the helpers to the controller and root are set last.
            onSpawn.controller = pc;
            gc.controller = pc;
            front.controllerGameObject = root;
            back.controllerGameObject = root;
            return root;
        }

        // The hero's animator controller as far as these jobs read it: Idle, and an Attack state entered
        // by the PerformAttack trigger whose clip turns the attack hitbox on and off.
        static RuntimeAnimatorController PlayerAnimatorController()
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            // The Attack state lasts 0.4 s, as attack.duration does, and its events turn the
            // hitbox on at 0.05 and off at 0.3.
            AnimatorStateDefinition attack = controller.AddState("Attack", 0.4f, false, "Attack");
            attack.clip = new AnimationClip("Attack", 0.4f);
            // The transformation states last 0.5 s and have no clip events.
            controller.AddState("TransformIn", 0.5f, false, "Transformation");
            controller.AddState("TransformOut", 0.5f, false, "Transformation");
            attack.clip.events = new AnimationEvent[]
            {
                new AnimationEvent { time = 0.05f, functionName = "Attack_ColOn" },
                new AnimationEvent { time = 0.3f, functionName = "Attack_ColOff" },
            };
            controller.AddTriggerTransition("PerformAttack", "Attack");
            controller.AddExitTransition("Attack", "Idle");
            // The normal power-up move: a one-second clip whose events swing the attack hitbox.
            AnimatorStateDefinition powerUp = controller.AddState("PowerUp", 1f, false, "PowerUp");
            powerUp.clip = new AnimationClip("PowerUp", 1f);
            powerUp.clip.events = new AnimationEvent[]
            {
                new AnimationEvent { time = 0.2f, functionName = "Attack_ColOn" },
                new AnimationEvent { time = 0.6f, functionName = "Attack_ColOff" },
            };
            controller.AddExitTransition("PowerUp", "Idle");
            return controller;
        }

        // A ground enemy as its prefab holds it: controller, fight, health, state machine, a hit box.
        public static AI2DController Enemy(Vector2 feet, float maxLife)
        {
            GameObject root = new GameObject("Enemy");
            // Built inactive and activated only once its components and references are set.
            root.SetActive(false);
            root.transform.position = feet;
            root.layer = LayerMask.NameToLayer("Enemy");
            Rigidbody2D body = root.AddComponent<Rigidbody2D>();
            // Physics2D gravity doesn't act on the enemy's body.
            body.gravityScale = 0f;
            HealthManager health = root.AddComponent<HealthManager>();
            FillSerialized(health, 0);
            health.maxLife = maxLife;
            FillSerialized(root.AddComponent<EnemyFight>(), 0);
            FillSerialized(root.AddComponent<EnemyGroundStateMachine>(), 0);
            GameObject graphics = Child(root, "graphics", Vector2.zero);
            graphics.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            graphics.AddComponent<MeshRenderer>();
            FillSerialized(graphics.AddComponent<CustomAnimator>(), 0);
            // A 1 by 2 trigger centered 1 above the feet, on the enemy layer.
            GameObject colliders = Child(root, "colliders", new Vector2(0f, 1f));
            colliders.layer = root.layer;
            BoxCollider2D hitBox = colliders.AddComponent<BoxCollider2D>();
            hitBox.size = new Vector2(1f, 2f);
            hitBox.isTrigger = true;
            GameObject physic = Child(root, "physicCol", new Vector2(0f, 1f));
            physic.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            AI2DController ai = root.AddComponent<AI2DController>();
            FillSerialized(ai, 0);
            ai.physicCol = physic.transform;
            ai.graphics = graphics;
            ai.colliders = colliders;
            ai.groundLayer = GroundLayer;
            ai.playerIdInputs = -1;
            root.SetActive(true);
            return ai;
        }

        // The dead soul prefab as its bundle load leaves it (DeadSoulParam.LoadedSoulPrefab): a soul
        // floating without gravity whose trigger notices the players coming near.
        public static GameObject DeadSoulLoaded()
        {
            // Shares prefabCount with the players, so its name doesn't collide with theirs.
            GameObject soul = EngineHost.CreatePrefab("DeadSoul" + (++prefabCount));
            Rigidbody2D body = soul.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            body.isKinematic = true;
            CircleCollider2D area = soul.AddComponent<CircleCollider2D>();
            area.radius = 3f;
            area.isTrigger = true;
            DeadSoul dead = soul.AddComponent<DeadSoul>();
            FillSerialized(dead, 0);
            dead.rigid = body;
            dead.myCol = area;
            // A mask with only the Player layer's bit set.
            dead.reactToThis = 1 << LayerMask.NameToLayer("Player");
            GameObject visual = Child(soul, "Visual", Vector2.zero);
            dead.visual = visual;
            dead.spriteRend = visual.AddComponent<SpriteRenderer>();
            // Each call replaces the registered soul prefab with the new one.
            DeadSoulParam.LoadedSoulPrefab = soul;
            return soul;
        }

        // The underworld soul prefab as the soul mode rule's bundle load leaves it: a floating body
        // with its references and the spring that ties it to its player.
        public static GameObject SoulLoaded()
        {
            GameObject soul = EngineHost.CreatePrefab("Soul" + (++prefabCount));
            Rigidbody2D body = soul.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            // The spring has no connected body yet.
            SpringJoint2D spring = soul.AddComponent<SpringJoint2D>();
            SoulReferences refs = soul.AddComponent<SoulReferences>();
            FillSerialized(refs, 0);
            refs.rigid = body;
            refs.joint = spring;
            return soul;
        }

        // A checkpoint of the map: its trigger box, standing on the ground at x.
        public static CheckPoint CheckPoint(int id, float x)
        {
            GameObject go = new GameObject("CheckPoint" + id);
            go.SetActive(false);
            // The root stands on the ground at (x, 0). The 2 by 4 trigger, offset 2 up, spans y 0
            // to 4 and x - 1 to x + 1.
            go.transform.position = new Vector3(x, 0f, 0f);
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2f, 4f);
            box.offset = new Vector2(0f, 2f);
            box.isTrigger = true;
            CheckPoint cp = go.AddComponent<CheckPoint>();
            FillSerialized(cp, 0);
            cp.id = id;
            GameObject input = Child(go, "InputNeeded", new Vector2(0f, 2f));
            cp.inputNeeded = input.AddComponent<InputNeeded>();
            FillSerialized(cp.inputNeeded, 0);
            go.SetActive(true);
            return cp;
        }

        /// <summary>
        /// All three jumps share durations 0.1 to 0.3 s and a Y force of 150; only the wall jump
        /// has an X force. The curves are flat at 1 from time 0 to 1, so the force doesn't change
        /// over the jump.
        /// </summary>
        static JumpValues Jump(string name, float wallJumpXForce)
        {
            JumpValues jump = new JumpValues();
            FillSerialized(jump, 1);
            jump.name = name;
            jump.jumpMinimumDuration = 0.1f;
            jump.jumpMaximumDuration = 0.3f;
            jump.jumpYForce = 150f;
            jump.wallJumpXForce = wallJumpXForce;
            jump.jumpForceDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            jump.runForceXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            jump.wallJumpForceXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            return jump;
        }

        static GameObject Child(GameObject parent, string name, Vector2 local)
        {
            GameObject go = new GameObject(name);
            // With worldPositionStays false, the parent's transform doesn't alter the child's
            // local values; localPosition is then set relative to the parent.
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = local;
            return go;
        }

        static WallCheck WallCheckChild(GameObject root, string name, bool isFront, float x)
        {
            // Placed at (x, 1) on the root's layer, with a 0.3 by 1 trigger box whose check sees
            // only the ground layer.
            GameObject go = Child(root, name, new Vector2(x, 1f));
            go.layer = root.layer;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.3f, 1f);
            box.isTrigger = true;
            WallCheck w = go.AddComponent<WallCheck>();
            w.isFront = isFront;
            w.layerGround = 1 << GroundLayer;
            return w;
        }

        // Gives null serialized fields the values the engine's serializer gives a component it
        // creates from an asset: a new instance of each [Serializable] class, empty arrays and lists.
        public static void FillSerialized(object o, int depth)
        {
            // Depth caps recursion at 6 levels, which also stops object graphs that refer to
            // themselves.
            if (o == null || depth > 6)
            {
                return;
            }
            // Walks the type and its bases, stopping at MonoBehaviour or object, so engine
            // base-class fields are left alone. DeclaredOnly keeps each field to the level that
            // declares it.
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Skips readonly and const fields, private fields without [SerializeField],
                    // and fields marked [NonSerialized].
                    if (f.IsInitOnly || f.IsLiteral || (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) || Attribute.IsDefined(f, typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    // Serializable structs from the game's assembly are boxed, filled and written
                    // back, since filling the box alone leaves the field's own copy unchanged.
                    if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.IsSerializable && ft.Assembly == typeof(PlayerControllerCustom).Assembly)
                    {
                        object boxed = f.GetValue(o);
                        FillSerialized(boxed, depth + 1);
                        f.SetValue(o, boxed);
                        continue;
                    }
                    if (ft == typeof(string))
                    {
                        if (f.GetValue(o) == null)
                        {
                            f.SetValue(o, "");
                        }
                        continue;
                    }
                    // Engine objects, other value types and delegates are kept as they are.
                    if (typeof(UnityEngine.Object).IsAssignableFrom(ft) || ft.IsValueType || ft == typeof(string) || typeof(Delegate).IsAssignableFrom(ft))
                    {
                        continue;
                    }
                    object value = f.GetValue(o);
                    if (value == null)
                    {
                        // Only one-dimensional arrays get an empty instance; a null
                        // multi-dimensional array stays null.
                        if (ft.IsArray && ft.GetArrayRank() == 1)
                        {
                            value = Array.CreateInstance(ft.GetElementType(), 0);
                        }
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            // A List<T> gets an empty list.
                            value = Activator.CreateInstance(ft);
                        }
                        else if (!ft.IsAbstract && !ft.IsInterface && !ft.IsGenericTypeDefinition && ft.IsSerializable && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        {
                            // Other concrete [Serializable] classes with a parameterless
                            // constructor, public or not, are created and filled one level deeper.
                            // A class without one stays null.
                            value = Activator.CreateInstance(ft, true);
                            FillSerialized(value, depth + 1);
                        }
                        if (value != null)
                        {
                            f.SetValue(o, value);
                        }
                    }
                    else if (!(value is IEnumerable) && ft.IsSerializable && depth < 6 && ft.Assembly == typeof(PlayerControllerCustom).Assembly)
                    {
                        // A non-null object from the game's assembly that isn't a collection is
                        // filled in place. Non-null arrays and lists are left as they are, their
                        // elements unfilled.
                        FillSerialized(value, depth + 1);
                    }
                }
            }
        }
    }
}
