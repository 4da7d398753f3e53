#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Enemies
{
    // Builds in code what an enemy prefab holds (the prefabs aren't in the repository), and the few
    // scene objects a fight needs. Only what the enemies' Awake/Start/OnEnable and the fight read.
    static class EnemyBuilder
    {
        // The scene side of a fight: a loaded ScenesLoader, a PlayerNetSpawner whose first players
        // spawned, the EnemiesManager and the camera. `players` hardware slots are in use;
        // `fightZones` is the size category's computeFightZone as the level's manager sets it.
        public static void FightScene(int players = 1, bool fightZones = false)
        {
            GlobalParam.LoadAll();
            GameObject holder = new GameObject("sceneloader");
            holder.SetActive(false);
            ScenesLoader loader = holder.AddComponent<ScenesLoader>();
            loader.Awake();
            loader.loaded = true;
            PlayerNetSpawner spawner = holder.AddComponent<PlayerNetSpawner>();
            PlayerNetSpawner.MyInstance = spawner;
            spawner.firstPlayersAlreadySpawned = true;
            // What the spawner's Start makes: the holder of released characters' animators.
            PlayerNetSpawner.disabledAnimatorsHandler = new GameObject("playerAnimatorsHandler");
            PlayerNetSpawner.isOnline = false;
            PlayerNetSpawner.hardwareController = new HardwareControllerAndInfo[4];
            for (int i = 0; i < 4; i++)
            {
                HardwareControllerAndInfo hardware = new HardwareControllerAndInfo();
                hardware.index = i;
                hardware.SetActive(i < players);
                PlayerNetSpawner.hardwareController[i] = hardware;
            }

            GameObject managers = new GameObject("managers");
            managers.SetActive(false);
            Add<SpecialRules>(managers);
            Add<PlayerUI>(managers);
            Add<PvPBehavior>(managers);
            Add<AdventureBehavior>(managers);
            Add<GlobalGameplayManager>(managers);
            Add<ObjectCurveMover>(managers);
            Add<Vibration>(managers);
            EnemiesManager enemies = Add<EnemiesManager>(managers);
            enemies.enemySizeCategory = new EnemySizeCategory[] { Filled(new EnemySizeCategory()) };
            enemies.enemySizeCategory[0].computeFightZone = fightZones;
            managers.SetActive(true);
            CameraRig();

            GameObject ground = new GameObject("ground");
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.transform.position = new Vector3(0f, -1f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(200f, 2f);
        }

        // The level's camera rig: PlayerCamera with its handlers and cameras, CameraSwitching,
        // ShakeCam and FightZoom. `standBack` is how far the scene puts the camera behind the play
        // plane (PlayerCamera keeps that z); at 0 nothing on the plane is on screen.
        public static PlayerCamera CameraRig(float standBack = 0f)
        {
            GameObject root = new GameObject("CameraRoot");
            root.SetActive(false);
            Child<ShakeCam>(root, "ShakeCam");
            FightZoom zoom = Child<FightZoom>(root, "FightZoom");
            zoom.fightCameraEffectHandler = zoom.gameObject;
            PlayerCamera camera = Child<PlayerCamera>(root, "PlayerCamera");
            camera.transform.localPosition = new Vector3(0f, 0f, -standBack);
            camera.cameraComp = Child<Camera>(camera.gameObject, "MainCamera");
            camera.cameraComp.gameObject.tag = "MainCamera";
            camera.multiPlayerEffectsHandler = Child<Transform>(camera.gameObject, "MultiPlayerEffects");
            camera.toolAndCineOffsetHandler = Child<Transform>(camera.gameObject, "ToolAndCineOffset");
            camera.zoomDezoomHandler = Child<Transform>(camera.gameObject, "ZoomDezoom");
            camera.cameraZoomHandler = Child<Transform>(camera.gameObject, "CameraZoom");
            camera.cameraCompPlayground = Child<Camera>(camera.gameObject, "PlaygroundCamera");
            // The depth of field marks the main camera; its rendering is left off.
            Magic.Visual.DepthOfField depth = camera.cameraComp.gameObject.AddComponent<Magic.Visual.DepthOfField>();
            depth.playgroundCamera = camera.cameraCompPlayground;
            depth.enabled = false;
            Child<CameraSwitching>(camera.gameObject, "CameraSwitching").playerCameraScriptComponent = camera;
            root.SetActive(true);
            return camera;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return Filled(component);
        }

        // An AI2DController ground enemy with its EnemyFight, HealthManager and EnemyGroundStateMachine,
        // built inactive; the caller sets fields and activates it.
        public static AI2DController GroundEnemy(string name, Vector3 position, float maxLife = 10f)
        {
            return GroundEnemy<EnemyGroundStateMachine>(name, position, maxLife);
        }

        // The controllable variant: the same body driven by the controlled state machine, waiting
        // for a player to take it over.
        public static AI2DController ControllableEnemy(string name, Vector3 position, float maxLife = 10f)
        {
            AI2DController ai = GroundEnemy<EnemyGroundControlledStateMachine>(name, position, maxLife);
            ai.isControlled = true;
            ai.gameObject.tag = "Player";
            InputHandler input = Add<InputHandler>(ai.gameObject);
            input.controller = ai;
            ai.inputHandler = input;
            return ai;
        }

        public static AI2DController GroundEnemy<TMachine>(string name, Vector3 position, float maxLife) where TMachine : Magic.StateMachine.StateMachine
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.transform.position = position;
            return Build<TMachine>(root, maxLife);
        }

        // The enemy prefab (an asset, as the level's spawners reference it).
        public static AI2DController GroundEnemyPrefab(string name, float maxLife = 10f)
        {
            return Build<EnemyGroundStateMachine>(EngineHost.CreatePrefab(name), maxLife);
        }

        private static AI2DController Build<TMachine>(GameObject root, float maxLife) where TMachine : Magic.StateMachine.StateMachine
        {
            root.layer = LayerMask.NameToLayer("Enemy");
            Rigidbody2D body = root.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            HealthManager health = Add<HealthManager>(root);
            health.maxLife = maxLife;
            Add<EnemyFight>(root);
            Add<TMachine>(root);

            GameObject graphics = new GameObject("graphics");
            graphics.transform.SetParent(root.transform, false);
            Animator animator = graphics.AddComponent<Animator>();
            animator.runtimeAnimatorController = EnemyAnimator();
            graphics.AddComponent<MeshRenderer>();
            Add<CustomAnimator>(graphics);
            Add<PixelShaderPresets>(graphics);
            Add<AnimationEventsHandler>(graphics).graphics = graphics.transform;

            GameObject colliders = new GameObject("colliders");
            colliders.transform.SetParent(root.transform, false);
            colliders.layer = root.layer;
            BoxCollider2D hitBox = colliders.AddComponent<BoxCollider2D>();
            hitBox.size = new Vector2(1f, 2f);
            hitBox.offset = new Vector2(0f, 1f);
            hitBox.isTrigger = true;

            GameObject physic = new GameObject("physicCol");
            physic.transform.SetParent(root.transform, false);
            physic.transform.localPosition = new Vector3(0f, 1f, 0f);
            physic.layer = root.layer;
            physic.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);

            GameObject groundCheck = new GameObject("groundCheck");
            groundCheck.transform.SetParent(root.transform, false);
            groundCheck.layer = root.layer;
            CircleCollider2D checkCircle = groundCheck.AddComponent<CircleCollider2D>();
            checkCircle.radius = 0.3f;
            checkCircle.isTrigger = true;
            Add<GroundCheck>(groundCheck).layers = 1 << LayerMask.NameToLayer("Ground");

            GameObject characterCol = new GameObject("characterCollider");
            characterCol.transform.SetParent(root.transform, false);
            characterCol.transform.localPosition = new Vector3(0f, 1f, 0f);
            characterCol.layer = LayerMask.NameToLayer("CharacterCollision");
            characterCol.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);

            AI2DController ai = Add<AI2DController>(root);
            ai.characterColliderGameObject = characterCol;
            ai.physicCol = physic.transform;
            ai.groundCheck = groundCheck.transform;
            ai.customGravity = 1f;
            ai.graphics = graphics;
            ai.colliders = colliders;
            ai.groundLayer = LayerMask.NameToLayer("Ground");
            ai.playerIdInputs = -1;
            return ai;
        }

        // The enemy's animator controller: the states the enemy code plays, their tags, and the
        // attack clip whose events switch the hitbox on and off.
        public static RuntimeAnimatorController EnemyAnimator()
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("Idle", 1f, true, "Idle");
            controller.AddState("Spawning", 0.2f, false, "Spawning");
            controller.AddState("Ready", 0.2f, false, "Ready");
            controller.AddState("Run", 1f, true, "Run");
            controller.AddState("Hit", 0.3f, false, "Hit");
            controller.AddState("Death", 0.5f, false, "Death");
            AnimatorStateDefinition attack = controller.AddState("Attack", 0.5f, false, "Attack");
            attack.clip = new AnimationClip("Attack", 0.5f);
            attack.clip.events = new AnimationEvent[]
            {
                new AnimationEvent { time = 0.1f, functionName = "Attack_ColOn" },
                new AnimationEvent { time = 0.35f, functionName = "Attack_ColOff" },
            };
            return controller;
        }

        // The enemy's baked animation data as its "anim_data" bundle load leaves it in the shared
        // table (no frames: nothing is drawn), so its CustomAnimator finishes its init and keeps
        // the controller's animator state info fresh, as the states that read animator tags need.
        public static void AnimDataLoaded(AI2DController enemy, string skeleton)
        {
            enemy.graphics.GetComponent<CustomAnimator>().skeletonDataAssetName = skeleton;
            if (enemy.graphics.GetComponent<MeshFilter>() == null)
            {
                enemy.graphics.AddComponent<MeshFilter>();
            }
            int code = skeleton.GetHashCode();
            if (!CustomAnimator.AllAnimators.allAnimators.ContainsKey(code))
            {
                CustomAnimator.AllAnimators.allAnimators[code] = new CustomAnimator.AllAnimatorData();
            }
            CustomAnimator.AllAnimators.allAnimators[code].initialMesh = new Mesh();
            if (!CustomAnimator.AllAnimators.skeletonDataAssetLoading.Contains(skeleton))
            {
                CustomAnimator.AllAnimators.skeletonDataAssetLoading.Add(skeleton);
            }
        }

        // The checkpoint lume fx as the level's preload leaves it: named in the fx list, its prefab
        // among the loaded fxs.
        public static GameObject LumeFx()
        {
            GameObject prefab = EngineHost.CreatePrefab("LumeCheckpoint");
            prefab.AddComponent<CheckPointLumeOnEnable>();
            FxGameObject fx = Filled(new FxGameObject());
            fx.Name = "LumeCheckpoint";
            fx.bundle.bundleNameShort = "lumecheckpoint";
            GlobalParam.FxList.fxDictionary[fx.Name] = fx;
            GlobalParam.FxList.fxReferences.lumeCheckpoint = fx.Name;
            if (ScenesLoader.CurrentlyLoadedFxes == null)
            {
                ScenesLoader.CurrentlyLoadedFxes = new System.Collections.Generic.List<ScenesLoader.ObjectToLoad>();
            }
            ScenesLoader.CurrentlyLoadedFxes.RemoveAll(o => o.Name == "lumecheckpoint");
            ScenesLoader.CurrentlyLoadedFxes.Add(new ScenesLoader.ObjectToLoad { Name = "lumecheckpoint", prefab = prefab });
            PrefabPool.GetInstance().Remove(prefab.name);
            PrefabPool.Instantiate(prefab, Vector3.zero, null, true, false, true);
            return prefab;
        }

        // One melee attack in the enemy's normal attack set, with the hitbox in front of it.
        public static EnemyAttack MeleeAttack(AI2DController enemy, float damage)
        {
            EnemyAttack attack = Filled(new EnemyAttack());
            attack.Name = "Bite";
            attack.damageValue = damage;
            attack.duration = 0.5f;
            EnemyAttacksSet set = Filled(new EnemyAttacksSet());
            set.type = EnemyAttackSetType.NormalMovement;
            set.attacks = new EnemyAttack[] { attack };
            EnemyFight fight = enemy.GetComponent<EnemyFight>();
            fight.attackSets = new EnemyAttacksSet[] { set };
            fight.minAttackCooldown = 0.1f;
            fight.maxAttackCooldown = 0.2f;
            AttackBox(enemy, new Vector2(1f, 1f), new Vector2(1.5f, 1f));
            return attack;
        }

        // The owner's attack hitbox as its prefab holds it: a child trigger box of `size` at `offset`,
        // switched off until the fight turns it on, its FightCollider linked to the owner.
        public static FightCollider AttackBox(CustomBehavior owner, Vector2 offset, Vector2 size)
        {
            GameObject go = new GameObject("attack");
            go.transform.SetParent(owner.transform, false);
            go.transform.localPosition = offset;
            go.layer = owner.gameObject.layer;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            box.enabled = false;
            FightCollider fight = Add<FightCollider>(go);
            fight.attachedGameObject = owner.gameObject;
            FightComponent comp = owner.GetComponent<FightComponent>();
            comp.attackColliders.attackCol = box;
            return fight;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            T c = go.AddComponent<T>();
            Filled(c);
            return c;
        }

        // What the engine's deserialisation gives a component: serializable class fields created,
        // arrays and lists empty, strings empty (a prefab never holds null there).
        public static T Filled<T>(T o)
        {
            Fill(o, 0);
            return o;
        }

        private static void Fill(object o, int depth)
        {
            if (o == null || depth > 6)
            {
                return;
            }
            for (Type t = o.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) || Attribute.IsDefined(f, typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    object v = f.GetValue(o);
                    if (ft == typeof(string))
                    {
                        if (v == null)
                        {
                            f.SetValue(o, string.Empty);
                        }
                    }
                    else if (ft.IsArray)
                    {
                        if (v == null)
                        {
                            f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                        }
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (v == null)
                        {
                            f.SetValue(o, Activator.CreateInstance(ft));
                        }
                    }
                    else if (ft == typeof(AnimationCurve))
                    {
                        if (v == null)
                        {
                            f.SetValue(o, new AnimationCurve());
                        }
                    }
                    else if (!typeof(UnityEngine.Object).IsAssignableFrom(ft) && (ft.Attributes & TypeAttributes.Serializable) != 0
                        && !ft.IsAbstract && !ft.IsInterface && !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != typeof(object).Assembly)
                    {
                        if (ft.IsValueType)
                        {
                            object boxed = v;
                            Fill(boxed, depth + 1);
                            f.SetValue(o, boxed);
                        }
                        else
                        {
                            if (v == null && ft.GetConstructor(Type.EmptyTypes) != null)
                            {
                                v = Activator.CreateInstance(ft);
                                f.SetValue(o, v);
                            }
                            Fill(v, depth + 1);
                        }
                    }
                }
            }
        }
    }
}
