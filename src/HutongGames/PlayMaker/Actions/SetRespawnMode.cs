/*
 * Switches the scene's RespawnPath between three modes when the state is entered: previous point,
 * indexed target, or trigger-driven respawning. It then finishes on the same frame. The
 * RespawnPath is found once in Awake with FindObjectOfType and reused. If none exists at that
 * time, the field stays null.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Change the respawn mode of the respawn path
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("Change respawn mode to last point or to a specific point.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetRespawnMode : FsmStateAction
    {
        public RespawnMode mode = RespawnMode.Target;
        public FsmInt targetIndex;

        private RespawnPath respawnPath;

        public override void Awake()
        {
            respawnPath = Object.FindObjectOfType<RespawnPath>();
        }

        public override void OnEnter()
        {
            // targetIndex is read only in the Target case. A mode value outside the three cases
            // changes nothing.
            switch (mode)
            {
                case RespawnMode.PreviousOne:
                    respawnPath.ChangeRespawnModeToPreviousOne();
                    break;
                case RespawnMode.Target:
                    respawnPath.ChangeRespawnModeToTarget(targetIndex.Value);
                    break;
                case RespawnMode.Triggers:
                    respawnPath.ChangeRespawnModeToTriggers();
                    break;
            }

            Finish();
        }
    }
}
