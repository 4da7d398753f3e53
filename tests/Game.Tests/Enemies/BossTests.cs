/*
 * Builds bosses in a fresh fight scene with EnemyBuilder, wires their parts by hand, activates
 * them and steps frames or seconds, then checks state-machine states, whether damage is taken,
 * animator states and the boss UI. The life-bar test builds a PlayMaker graph in code: its Fight
 * state shows the name card and the bar, and the BOSS_DEAD event moves it to a Won state that
 * hides the bar. The Bone and Step helpers supply the centipede tail's bones and its life-ratio
 * steps.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class BossTests : EnemyTestsBase
    {
        // The arena's PlayMaker graph shows the boss name card and its life bar; the bar follows the
        // boss's life as it is hurt, and the graph hides it when the fight ends.
        [Fact]
        public void BossBarFollowsTheBossLifeUntilTheGraphHidesIt()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController boss = EnemyBuilder.GroundEnemy("boss", Vector3.zero, 40f);
            boss.gameObject.SetActive(true);
            PlayerUI ui = PlayerUI.GetPlayerUI();
            // The bar and name-card pieces are put on the shared PlayerUI by hand. The handler
            // starts inactive, so its later activation shows that the graph displayed it.
            ui.bossLifeBar = EnemyBuilder.Filled(new BossLifeBarInfo());
            ui.bossLifeBar.handler = new GameObject("bossBar");
            ui.bossLifeBar.handler.SetActive(false);
            ui.bossLifeBar.lifeTransform = new GameObject("life").transform;
            ui.bossLifeBar.lifeTransform.SetParent(ui.bossLifeBar.handler.transform, false);
            ui.bossNamePanelPrefab = EngineHost.CreatePrefab("BossName");
            new GameObject("name").AddComponent<Localize>().transform.SetParent(ui.bossNamePanelPrefab.transform, false);
            new GameObject("desc").AddComponent<Localize>().transform.SetParent(ui.bossNamePanelPrefab.transform, false);
            EngineHost.Step(2);

            GameObject arena = new GameObject("arena");
            PlayMakerFSM fsm = arena.AddComponent<PlayMakerFSM>();
            DisplayBossLifeBar bar = new DisplayBossLifeBar();
            // The bar tracks the boss through this single object; the array of further controllers
            // is left empty.
            bar.controllerObject = new FsmGameObject("boss") { Value = boss.gameObject };
            bar.controllerObjects = new FsmArray();
            // Both Fight actions run without any event being sent, as the checks after two frames
            // show.
            fsm.Fsm.AddState("Fight", new DisplayBossName { bossNameId = "Boss/Name", bossDescId = "Boss/Desc", remainTime = 1f }, bar);
            fsm.Fsm.AddState("Won", new HideBossLifeBar());
            fsm.Fsm.AddTransition("Fight", "BOSS_DEAD", "Won");
            EngineHost.Step(2);

            Assert.True(ui.bossLifeBar.handler.activeSelf);
            Localize[] card = ui.GetComponentsInChildren<Localize>();
            // Children are read in the order they were parented, so the name term comes before the
            // description term.
            Assert.Equal(new[] { "Boss/Name", "Boss/Desc" }, new[] { card[0].Term, card[1].Term });

            boss.HealthManager.ApplyDamage(10f, null);
            EngineHost.Step(2);
            // Worked number: 40 life minus 10 damage leaves 30, and 30 / 40 = 0.75 is the bar's x
            // scale, checked to three decimals.
            Assert.Equal(0.75f, ui.bossLifeBar.lifeTransform.localScale.x, 3);

            // 1.2 s is longer than the card's 1 s remainTime, so the card and its Localize
            // children are gone.
            EngineHost.StepSeconds(1.2f);
            Assert.Empty(ui.GetComponentsInChildren<Localize>());

            // The transition added above sends this event from Fight to Won, where HideBossLifeBar
            // runs.
            fsm.SendEvent("BOSS_DEAD");
            EngineHost.Step(2);
            Assert.False(ui.bossLifeBar.handler.activeSelf);
            // Hiding the bar clears the activation flag as well as deactivating the handler.
            Assert.False(ui.bossLifeBarActivated);
        }

        // The centipede's tail fights in steps: when its life falls under the next step's ratio it
        // becomes untouchable, the hundred eyes take the big hit and the tail plays its step change.
        [Fact]
        public void CentipedeTailChangesStepWhenItsLifeFallsUnderTheNextRatio()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController tail = EnemyBuilder.GroundEnemy<EnemyGroundStateMachine_Boss_Centipede_Tail>("tail", Vector3.zero, 100f);
            EnemyGroundStateMachine_Boss_Centipede_Tail machine = tail.GetComponent<EnemyGroundStateMachine_Boss_Centipede_Tail>();
            // Root bone at the tail's origin and tip bone 6 units above it, both as children of
            // the tail.
            machine.rootBone = Bone(tail, "root", Vector2.zero);
            machine.lastBone = Bone(tail, "tip", new Vector2(0f, 6f));
            machine.invisiblePosition = new GameObject("hidden").transform;
            machine.fightTail.megaAttackPosition = new GameObject("mega").transform;
            GameObject eyes = new GameObject("hundredEyes");
            machine.hundredEyesAnimator = eyes.AddComponent<Animator>();
            machine.hundredEyesAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
            // Two steps, at life ratios 1 and 0.5; the first is current from the start, as
            // asserted below.
            machine.fightTail.allBossSteps = new CentipedeStep[] { Step(1f), Step(0.5f) };
            RuntimeAnimatorController tailAnimations = EnemyBuilder.EnemyAnimator();
            // A 2 s, non-looping clip, so it is still playing when it is checked 0.6 s after the
            // step change.
            tailAnimations.AddState("StepChange", 2f, false);
            tail.graphics.GetComponent<Animator>().runtimeAnimatorController = tailAnimations;
            tail.gameObject.SetActive(true);
            EngineHost.Step(3);
            Assert.True(machine.IsStateActive("FightGeneral"));
            Assert.Same(machine.fightTail.allBossSteps[0], machine.fightTail.currentStep);

            // 40 of 100 leaves a ratio of 0.6, still above the next step's 0.5, so no step change
            // and damage is still taken.
            tail.HealthManager.ApplyDamage(40f, null);
            EngineHost.Step(3);
            Assert.True(tail.Fight.CanReceiveDamages);

            // 20 more leaves 40 of 100, a ratio of 0.4, which falls under 0.5 and starts the step
            // change.
            tail.HealthManager.ApplyDamage(20f, null);
            EngineHost.StepSeconds(0.6f);
            Assert.False(tail.Fight.CanReceiveDamages, "untouchable during the step change");
            Assert.True(machine.hundredEyesAnimator.GetCurrentAnimatorStateInfo(0).IsName("BigHit"));
            Assert.True(tail.Animator.GetCurrentAnimatorStateInfo(0).IsName("StepChange"));
        }

        // The centipede's body starts its fight closing in on the players.
        [Fact]
        public void CentipedeBodyStartsGoingNearThePlayers()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController body = EnemyBuilder.GroundEnemy<EnemyGroundStateMachine_Boss_Centipede>("centipede", Vector3.zero, 100f);
            body.gameObject.SetActive(true);
            EngineHost.Step(3);
            // Both states must be active at once after three frames.
            Assert.True(body.stateMachine.IsStateActive("FightGoNearPlayer"));
            Assert.True(body.stateMachine.IsStateActive("FightGeneral"));
        }

        /// <summary>
        /// Makes a named child of the owner; SetParent with false keeps the given value as its
        /// local position.
        /// </summary>
        private static Transform Bone(AI2DController owner, string name, Vector2 local)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(owner.transform, false);
            bone.localPosition = local;
            return bone;
        }

        /// <summary>
        /// A step that triggers at the given life ratio and has a single attack entry: SpitPoison
        /// with ratio 1.
        /// </summary>
        private static CentipedeStep Step(float lifeRatio)
        {
            CentipedeStep step = EnemyBuilder.Filled(new CentipedeStep());
            step.triggeredAtLifeRatio = lifeRatio;
            CentipedeAttackAndRatio spit = EnemyBuilder.Filled(new CentipedeAttackAndRatio());
            spit.type = CentipedeBossAttackType.SpitPoison;
            spit.ratio = 1f;
            step.attacksAndRatio = new CentipedeAttackAndRatio[] { spit };
            return step;
        }
    }
}
