/*
 * Walks every action of every state in this FSM and calls Reset on each SpawnObjects action it
 * finds, then finishes at once. This restores those actions to their defaults for later visits to
 * their states.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get all players corresponding to certain conditions.")]
    public class ResetSpawnObject : FsmStateAction
    { 
        public override void OnEnter()
        {
            var allState = Fsm.States;
            for(int i =0; i < allState.Length;i++)
            {
                for(int j=0;j< allState[i].Actions.Length;j++)
                {
                    // This is the action array of state i; only entries that are SpawnObjects are
                    // reset.
                    var newAction = allState[i].Actions;
                    if(newAction[j] is SpawnObjects)
                    {
                        newAction[j].Reset();
                    }
                }
            }

            Finish();
        }
    }
}
