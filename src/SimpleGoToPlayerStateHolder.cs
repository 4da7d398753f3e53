/*
 * Component wrapper that returns its serialized go-to-player state from GetState.
 */
using Magic;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

public class SimpleGoToPlayerStateHolder : StateHolder
{
	public override Magic.StateMachine.State GetState()
	{
		return state;
	}
	
	public SimpleGoToPlayerState state;	
}
