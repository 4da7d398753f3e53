/*
 * PlayMaker action that listens for a chosen CustomMessage while its state is active and sends
 * messageReceivedEvent when the message arrives. The sender is stored in storeSender when it is a
 * GameObject or a Custom2DController; otherwise storeSender keeps its value.
 */
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/WaitFor"), Tooltip("Wait for any controlled enemy to stop being controlled."),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class WaitForMessage : FsmStateAction
    {
        public CustomMessage messageType;

        public FsmEvent messageReceivedEvent;

        [UIHint(UIHint.Variable), Tooltip("Store the sender if it can be converted to GameObject. Be wary of null values!")]
        public FsmGameObject storeSender;

        public override void OnEnter()
        {
            // The listener exists only between entry and exit, so messages outside this state are
            // ignored.
            EventManager.AddListener(messageType, OnEndOfControl);
        }

        public override void OnExit()
        {
            EventManager.RemoveListener(messageType, OnEndOfControl);
        }

        private void OnEndOfControl(object sender)
        {
            GameObject go = sender as GameObject;
            if (go == null)
            {
                Custom2DController controller = sender as Custom2DController;
                if (controller != null)
                    go = controller.gameObject;
            }

            if (go != null)
                storeSender.Value = go;

            // The event is sent even when no sender could be stored.
            Fsm.Event(messageReceivedEvent);
        }
    }
}
