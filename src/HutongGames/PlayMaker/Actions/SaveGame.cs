using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Save the game
    /// </summary>
    [ActionCategory("Magic/General")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SaveGame : FsmStateAction
    {
        public override void OnEnter()
        {
            // Writes the normal save as it is, and the state finishes at once.
            SaveManager.SaveNormalSave();

            Finish();
        }
    }

}
