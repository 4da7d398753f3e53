/*
 * Marks one global ability as unlocked in the save data held by SaveManager, then finishes on the
 * same frame. When saveGameAfter is set, it also writes the normal save right away.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Unlock an ability in saves
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("Unlock an ability in saves")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class UnlockAbility : FsmStateAction
    {
        public AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType globalAbilityType;
        public bool saveGameAfter;

        public override void OnEnter()
        {
            // The switch has only a default branch, so every ability type goes through
            // SetGlobalAbility with true.
            switch (globalAbilityType)
            {
                default:
                    SaveManager.GetSavedData().abilitiesHardSaveValues.globalAbilities.SetGlobalAbility(globalAbilityType, true);
                    break;
            }

            if (saveGameAfter)
            { 
                SaveManager.SaveNormalSave();
            }
            Finish();
        }

        public override void Reset()
        {
            // Resetting the action turns saveGameAfter on, so saving right away is the default.
            saveGameAfter = true;
            base.Reset();
        }
    }

}
