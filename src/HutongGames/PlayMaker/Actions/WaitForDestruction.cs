/*
 * PlayMaker action that sends destructionEvent when the target's Destructible raises
 * DestroyedEvent, or when the target variable becomes None or its GameObject becomes null. A
 * coroutine checks for the null case once per frame, and the handler is unsubscribed on exit.
 */
using System.Collections;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/WaitFor"), Tooltip(
        "Wait for a gameObject with a Destructible component to be destroyed, or any object to become null."),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class WaitForDestruction : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject target;
        public FsmEvent destructionEvent;

        Destructible destructible;

        public override void OnEnter()
        {
            // A target already missing on entry starts neither the subscription nor the coroutine,
            // and no event is sent.
            if (target.IsNone || target.Value == null)
                return;
            destructible = target.Value.GetComponent<Destructible>();
            if (destructible != null)
                destructible.DestroyedEvent += OnDestruction;
            StartCoroutine(CheckIfNull());
        }

        public override void OnExit()
        {
            if (destructible != null)
                destructible.DestroyedEvent -= OnDestruction;
        }

        void OnDestruction()
        {
            Fsm.Event(destructionEvent);
        }

        IEnumerator CheckIfNull()
        {
            // Unity's overloaded null check makes a destroyed GameObject compare equal to null, so
            // destruction is caught even without a Destructible.
            while (!target.IsNone && target.Value != null)
                yield return null;
            Fsm.Event(destructionEvent);
        }
    }
}
