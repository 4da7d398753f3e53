/*
 * Builds a two-state machine (Idle, Breaking) in Start and enters Idle; any collider entering this
 * trigger fires the PlayerEnter event into it.
 */
using UnityEngine;
using RSG;
using Magic.Helpers;

public class DoubleBreakablePlateformGPE : MonoBehaviour 
{
	public float rotationAmplitude = 90f;
	public Transform[] clockwise;
	public Transform[] counterclockwise;
	public Transform[] falling;

	public int solidity;
	
	public AnimationCurve hitRotation;
	public AnimationCurve breakRotation;

	IState fsm;

	void Start () 
	{
		
		fsm = new StateMachineBuilder()
				.State("Idle")
					.Enter((state) =>
					{
						MagicDebug.DebugLog("DoubleBreakable Enter IDLE", null);
					})
					.Event("PlayerEnter", (state) =>
					{
						
					})
				.End()
				.State("Breaking")
					.Update((state, deltaTime) =>
					{
						MagicDebug.DebugLog("Breaking", null);
					})
				.End()
				.Build();
		
		fsm.ChangeState("Idle");	

	}



	private void OnTriggerEnter(Collider other)
	{
		// Needs Start to have run first, since fsm is built there; in Idle this event's handler
		// does nothing.
		fsm.TriggerEvent("PlayerEnter");
	}

}
