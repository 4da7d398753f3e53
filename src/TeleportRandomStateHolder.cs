/*
 * Component wrapper that returns its serialized random-teleport state from GetState.
 */
using Magic;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

public class TeleportRandomStateHolder : StateHolder
{
	public override Magic.StateMachine.State GetState()
	{
		return state;
	}
	
	public TeleportRandomState state;	
}
