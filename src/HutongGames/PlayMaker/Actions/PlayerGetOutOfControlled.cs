/*
 * Sends every spawned player whose GetIsControlled returns true to the "WaitForControl" state of
 * its state machine, then finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Put all players out of controlled.")]
    public class PlayerGetOutOfControlled : FsmStateAction
    {
        public override void OnEnter()
        {
            for(int i =0; i< PlayerNetSpawner.SpawnedPlayers.Count;i++)
            {
                if(PlayerNetSpawner.SpawnedPlayers[i].GetIsControlled())
                {
                    PlayerNetSpawner.SpawnedPlayers[i].stateMachine.TransitionTo("WaitForControl");
                }
            }

            Finish();
        }
    }
}
