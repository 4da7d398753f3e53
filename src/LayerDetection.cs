/*
 * Sends one configured message to a state machine whenever a collider on a masked layer enters
 * this trigger; isPlayerMessage picks which of the two messages.
 */
using Magic.StateMachine;
using UnityEngine;

public class LayerDetection : MonoBehaviour
{
	public LayerMask toDetect;
	public StateMachine stateMachineToWarn;
	public bool isPlayerMessage;
	public EnemyStateMachineMessage message;
	public PlayerStateMachineMessage messagePlayer;

	public void OnTriggerEnter2D(Collider2D col)
	{
		if (stateMachineToWarn == null)
			return;
		// Layer 8 gives bit 256, which survives the AND only if the mask includes it.
		if ((1 << col.gameObject.layer & this.toDetect.value) == (1 << col.gameObject.layer))
		{
			if (this.isPlayerMessage)
			{
				this.stateMachineToWarn.SendMessageToStateMachine(this.messagePlayer, null);
			}
			else
			{
				this.stateMachineToWarn.SendMessageToStateMachine(this.message, null);
			}

		}
	}
}
