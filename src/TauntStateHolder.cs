/*
 * Component wrapper that returns its serialized taunt state from GetState.
 */
using Magic;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

public class TauntStateHolder : StateHolder
{
	public override Magic.StateMachine.State GetState()
	{
		return state;
	}
	
	public TauntState state;	
}
