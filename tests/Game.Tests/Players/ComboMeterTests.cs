using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 12: the combo meter (GlobalGameplayManager): a player's hit on an enemy raises the combo of
    // the player's UI slot; when no hit follows in time the combo ends and turns into power points.
    public class ComboMeterTests
    {
        [Fact]
        public void HitRaisesTheComboWhichExpiresIntoPowerPoints()
        {
            TestWorld.Reset();
            AI2DController enemy;
            PlayerControllerCustom pc = PlayerBuilder.HeroBeforeEnemy(out enemy);
            pc.FightP.CurrentPowerUpRessource = 0f;
            GlobalGameplayManager manager = Object.FindObjectOfType<GlobalGameplayManager>();
            manager.comboStepsThreshold = new int[] { 1, 5 };
            manager.maxTimeWithoutHitComboMeter = 1f;
            float manaPerCombo = GlobalGameParam.singleton.comboMeterManaPerCombo;
            GlobalGameParam.singleton.comboMeterManaPerCombo = 4f;
            try
            {
                HitAndWait(pc, enemy, manager);
            }
            finally
            {
                GlobalGameParam.singleton.comboMeterManaPerCombo = manaPerCombo;
            }
        }

        static void HitAndWait(PlayerControllerCustom pc, AI2DController enemy, GlobalGameplayManager manager)
        {
            ReInput.HostPress(0, "Attack");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Attack");
            EngineHost.StepSeconds(0.2f);
            Assert.Equal(7f, enemy.HealthManager.CurrentLife);
            int slot = pc.GetIdPlayerUI_ID();
            GlobalGameplayManager.ComboInfo combo = manager.GetComboInfo()[slot];
            Assert.Equal(1, combo.comboValue);
            Assert.Equal(1, manager.GetUnlockedComboThresholdCount(slot));

            // One second without a hit ends the combo; its 1 hit at 4 points reaches the hero 0.5 s later.
            EngineHost.StepSeconds(2f);
            Assert.Equal(0, combo.comboValue);
            Assert.Equal(0, manager.GetUnlockedComboThresholdCount(slot));
            Assert.Equal(4f, pc.FightP.CurrentPowerUpRessource, 3);
        }
    }
}
