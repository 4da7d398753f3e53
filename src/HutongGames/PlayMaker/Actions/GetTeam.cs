/*
 * Writes the PvP team index of the player who owns a target GameObject into an int variable,
 * finishing on the same frame. The output is set to -1 first. It stays -1, and the case is logged,
 * when there is no target, no Custom2DController, or no activated hardware record for that player.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory ("Magic/GameModes")]
    [Tooltip("Get Team index of linked player")]
    [HelpUrl("http://wiki.example/w/browse/#view=ViewFolder&param=PlayMaker%20Actions")]
    public class GetTeam : ComponentAction<Custom2DController>
    {
        [RequiredField]
        [Tooltip("The player that will be checked")]
        public FsmOwnerDefault target;
        [Tooltip("The team output")]
        public FsmInt storeTeamIndex;

        public override void OnEnter()
        {
            storeTeamIndex.Value = -1;
            GameObject obj = Fsm.GetOwnerDefaultTarget(target);

            if (!UpdateCache(obj))
            {
                FsmDebugUtility.Log(Fsm, "No target in GetTeam");

                Finish();
                return;
            }

            var controller = obj.GetComponent<Custom2DController>();

            if (controller)
            {
                // The team is taken from the hardware record's pvpData only when that record
                // exists and is activated.
                var hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);
                if (hardware != null && hardware.activated)
                {
                    storeTeamIndex.Value = hardware.pvpData.team;
                }
            }
            // This check covers both the missing-controller case and the inactive-hardware case. A
            // stored team value of -1 would also be logged here.
            if (storeTeamIndex.Value == -1)
            {
                FsmDebugUtility.Log(Fsm, "Something wrong in GetTeam");
            }

            Finish();
        }
    }
}
