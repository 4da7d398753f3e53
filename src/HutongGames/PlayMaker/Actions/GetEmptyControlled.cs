/*
 * Copies PlayerNetSpawner's empty-controlled controllers into `storeControlled` as their
 * GameObjects and stores their count, writing each output only when it is assigned, then finishes
 * at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get all Empty controlled.")]
    public class GetEmptyControlled : FsmStateAction
    {
        [UIHint(UIHint.Variable), ArrayEditor(VariableType.GameObject)]
        public FsmArray storeControlled;
        [UIHint(UIHint.Variable)] 
        public FsmInt storeCount;

        public override void OnEnter()
        {
            GetAll();
            Finish();
        }

        private void GetAll()
        {
            List<Custom2DController> players = PlayerNetSpawner.EmptyControlledControllers;

            if (!storeControlled.IsNone)
            {
                storeControlled.Values = players.Select(contr => contr.gameObject).ToArray();
            }

            if (!storeCount.IsNone)
            {
                storeCount.Value = players.Count;
            }
        }
    }
}
