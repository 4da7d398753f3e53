/*
 * Forwards animation events to ObjectToSendMessages by method name through SendMessage.
 */
using UnityEngine;

public class AnimationEventCatcher : MonoBehaviour
{
    public GameObject ObjectToSendMessages;
    public void EndOfPowerUp()
    {
        ObjectToSendMessages.SendMessage("EndOfPowerUp");
    }
    public void CatchEvent(string messageToSend)
    {
        ObjectToSendMessages.SendMessage(messageToSend);
    }
}
