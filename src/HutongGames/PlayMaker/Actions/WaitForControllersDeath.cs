/*
 * PlayMaker action that sends onDeath once no controller from an array is still alive. On the
 * first update after entering the state, it collects the CustomBehavior of each non-null array
 * entry. Every later update scans that list. A None array or an empty list sends onDeath at once,
 * after logging an error.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/WaitFor"), Tooltip(
        "Wait for all controllers in array to be dead. The Finish event is sent when it's the case.")]
    public class WaitForControllersDeath : FsmStateAction
    {
        [UIHint(UIHint.Variable), ArrayEditor(VariableType.GameObject)]
        public FsmArray enemies;

        public FsmEvent onDeath;

        private bool initDone;
        List<CustomBehavior> toTest = new List<CustomBehavior>();

        public override void OnEnter()
        {
            base.OnEnter();

            // Resetting the flag makes the list rebuild on every state entry, so changes to the
            // array between entries are picked up.
            initDone = false;
        }

        private void Init()
        {
            if (!enemies.IsNone)
            {
                toTest.Clear();

                for (int i = 0; i < enemies.Values.Length; i++)
                {
                    if (enemies.Values[i] != null)
                    {
                        // Entries without a CustomBehavior are skipped. An array holding only such
                        // objects therefore yields an empty list and an immediate onDeath.
                        CustomBehavior cb = ((GameObject) enemies.Values[i]).GetComponent<CustomBehavior>();
                        if (cb)
                        {
                            toTest.Add(cb);
                        }
                    }
                }
            }
            initDone = true;
        }

        public override void OnExit()
        {
            base.OnExit();

            initDone = false;
        }

        public override void OnUpdate()
        {
            if (!initDone)
            {
                Init();
            }

            if (enemies.IsNone || toTest == null)
            {
                // Because if enemies whre None, then all went well and we should continue.
                MagicDebug.DebugLogError("Go Out of WaitForControllersDeath because NULL");
                Fsm.Event(onDeath);
            }
            else if (toTest.Count <= 0)
            {
                // Because if list were empty, then all went well and we should continue.
                MagicDebug.DebugLogError("Go Out of WaitForControllersDeath because list empty");
                Fsm.Event(onDeath);
            }
            else
            {
                // Despite its name, this flag becomes true when at least one controller still
                // exists, is not IsDead and is active in the hierarchy. For example, if of three
                // entries one is destroyed, one is IsDead and one is inactive, no live controller
                // is found and onDeath is sent.
                bool allAreDead = false;
                for (int i = 0; i < toTest.Count; i++)
                {
                    if (toTest[i] && !toTest[i].IsDead && toTest[i].gameObject.activeInHierarchy)
                    {
                        allAreDead = true;
                        break;
                    }
                }
                if (!allAreDead)
                    Fsm.Event(onDeath);
            }
        }
    }
}
