/*
 * Builds a PlayMaker FSM at runtime whose states Read, Unlock and ReadAgain share one FsmBool.
 * Each GetSavedAbilities writes the saved air-dash status into that bool. The parameters and save
 * manager are started first so the actions have a save to read and write.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 13: a level's PlayMaker graph unlocks a saved ability (UnlockAbility); GetSavedAbilities reads it back.
    public class UnlockAbilityTests
    {
        [Fact]
        public void UnlockAbilityActionUnlocksTheAirDashInTheSave()
        {
            TestWorld.Reset();
            GlobalParam.LoadAll();
            Services.ServicesWorld.StartSaveManager();
            GameObject go = new GameObject("AirDashShrine");
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            FsmBool unlocked = fsm.FsmVariables.GetFsmBool("Unlocked");
            // Set to true first, so the later false proves Read overwrote it from the save.
            unlocked.Value = true;
            fsm.Fsm.AddState("Read", new GetSavedAbilities { globalAbilityType = AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash, storeResult = unlocked });
            fsm.Fsm.AddState("Unlock", new UnlockAbility { globalAbilityType = AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash, saveGameAfter = true });
            fsm.Fsm.AddState("ReadAgain", new GetSavedAbilities { globalAbilityType = AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash, storeResult = unlocked });
            fsm.Fsm.AddTransition("Read", "UNLOCK", "Unlock");
            fsm.Fsm.AddTransition("Unlock", "FINISHED", "ReadAgain");
            // These frames run Read only; leaving it needs the UNLOCK event.
            EngineHost.Step(2);
            Assert.False(unlocked.Value);

            // UNLOCK enters Unlock, whose FINISHED leads to ReadAgain, so two frames refresh the
            // bool.
            fsm.SendEvent("UNLOCK");
            EngineHost.Step(2);
            Assert.True(unlocked.Value);
            // Also reads the save directly, apart from the FSM variable.
            Assert.True(SaveManager.GetSavedData().abilitiesHardSaveValues.globalAbilities.GetGlobalAbility(AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash));
        }
    }
}
