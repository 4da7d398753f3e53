/*
 * Copies the saved unlock flag for one global ability into a bool FSM variable and finishes on the
 * same frame. When the output variable is set to None, the save data is not read at all.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Read an ability unlock state from saves
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("Store if a given ability is unlocked in saves")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetSavedAbilities : FsmStateAction
    {
        public AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType globalAbilityType;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;

        public override void OnEnter()
        {
            if (storeResult.IsNone)
            {
                Finish();
                return;
            }

            // The switch has only a default branch, so every ability type is read the same way,
            // through GetGlobalAbility.
            switch (globalAbilityType)
            {
                default:
                    // The value comes from the save data held by SaveManager at the moment the
                    // state is entered.
                    storeResult.Value = SaveManager.GetSavedData().abilitiesHardSaveValues.globalAbilities.GetGlobalAbility(globalAbilityType);
                    break;
            }

            Finish();
        }
    }
}
