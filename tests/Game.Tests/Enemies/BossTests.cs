using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class BossTests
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
            bar.controllerObject = new FsmGameObject("boss") { Value = boss.gameObject };
            bar.controllerObjects = new FsmArray();
            fsm.Fsm.AddState("Fight", new DisplayBossName { bossNameId = "Boss/Name", bossDescId = "Boss/Desc", remainTime = 1f }, bar);
            fsm.Fsm.AddState("Won", new HideBossLifeBar());
            fsm.Fsm.AddTransition("Fight", "BOSS_DEAD", "Won");
            EngineHost.Step(2);

            Assert.True(ui.bossLifeBar.handler.activeSelf);
            Localize[] card = ui.GetComponentsInChildren<Localize>();
            Assert.Equal(new[] { "Boss/Name", "Boss/Desc" }, new[] { card[0].Term, card[1].Term });

            boss.HealthManager.ApplyDamage(10f, null);
            EngineHost.Step(2);
            Assert.Equal(0.75f, ui.bossLifeBar.lifeTransform.localScale.x, 3);

            EngineHost.StepSeconds(1.2f);
            Assert.Empty(ui.GetComponentsInChildren<Localize>());

            fsm.SendEvent("BOSS_DEAD");
            EngineHost.Step(2);
            Assert.False(ui.bossLifeBar.handler.activeSelf);
            Assert.False(ui.bossLifeBarActivated);
        }
    }
}
