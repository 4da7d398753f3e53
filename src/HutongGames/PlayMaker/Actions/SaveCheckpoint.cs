/*
 * Saves progression at the CheckPoint on a chosen GameObject, which defaults to the FSM owner,
 * tagged with the active scene's name. The action finishes on the same frame. Nothing is saved
 * when the target does not pass UpdateCache.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory ("Magic/General")]
    [Tooltip("Save progression at the designated checkpoint.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SaveCheckpoint : ComponentAction<CheckPoint>
    {
        [RequiredField]
        public FsmOwnerDefault checkpointObject;
        
        public override void OnEnter()
        {
            var checkpointObj = Fsm.GetOwnerDefaultTarget(checkpointObject);

            if (UpdateCache(checkpointObj))
            {
                CheckPoint checkpoint = checkpointObj.GetComponent<CheckPoint>();
                // The scene name is read at call time, so it is the scene that is active when the
                // state is entered.
                string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                SaveManager.SaveCheckPoint(sceneName, checkpoint, false);
            }

            Finish();
        }
    }
}
