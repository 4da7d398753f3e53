/*
 * Component wrapper that returns its serialized teleport-to-player state from GetState.
 */
using Magic;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

public class TeleportToPlayerStateHolder : StateHolder
{
	public override Magic.StateMachine.State GetState()
	{
		return state;
	}
	
	public TeleportToPlayerState state;	
}
