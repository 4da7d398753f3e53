using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// reset game save
    /// </summary>
    [ActionCategory("Magic/General")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ResetSave : FsmStateAction
    {
        public override void OnEnter()
        {
            // Only the normal saves are reset, and the action finishes right after.
            SaveManager.ResetNormalSaves();

            Finish();
        }
    }

}
