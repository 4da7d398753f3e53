using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: the crush trap loops down to its target and back up, its animator's speed making one
    // loop last its duration; its damage is on only on the way down. (The motion itself comes from
    // the trap's animation clips, which aren't here: the loops are timed, the body stays put.)
    public class CrushTrapTests
    {
        [Fact]
        public void TrapAlternatesItsLoopsOnTimeAndHurtsOnlyOnTheWayDown()
        {
            TestWorld.Reset();
            GameObject trapGo = new GameObject("CrushTrap");
            trapGo.SetActive(false);
            trapGo.transform.position = new Vector3(0f, 5f, 0f);
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("Downward Loop", 4f);   // clips of one unit a second over the 4 units
            controller.AddState("Upward Loop", 4f);
            Animator animator = trapGo.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            BoxCollider2D hurtBox = trapGo.AddComponent<BoxCollider2D>();
            hurtBox.isTrigger = true;
            DamageTrigger damage = trapGo.AddComponent<DamageTrigger>();
            Players.PlayerBuilder.FillSerialized(damage, 0);
            CrushTrap trap = trapGo.AddComponent<CrushTrap>();
            trap.target = new GameObject("CrushTarget").transform;
            trap.target.position = new Vector3(0f, 1f, 0f);
            trap.duration = 0.5f;
            trapGo.SetActive(true);

            EngineHost.StepSeconds(0.3f);
            Assert.Equal(8f, animator.speed);            // 4 units in 0.5 s
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Downward Loop"));
            Assert.True(damage.enabled);

            EngineHost.StepSeconds(0.4f);                // the loop ends: back up, harmless
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Upward Loop"));
            Assert.False(damage.enabled);

            EngineHost.StepSeconds(0.5f);                // and down again
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Downward Loop"));
            Assert.True(damage.enabled);
        }
    }
}
