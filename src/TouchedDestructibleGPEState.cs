using UnityEngine;

/// <summary>
/// Entered each time the object is touched; every entry uses up one touch, and the last one sends
/// it to Exploding.
/// </summary>
public class TouchedDestructibleGPEState : DestructibleGPEState
{


	/// <summary>
	/// Initialize your state.
	/// </summary>
	public TouchedDestructibleGPEState ()
	{

	}

	public override void Enter ()
	{
		destructibleGPE.AnimationTime = 0;
		// Counts down to exactly zero, so a count that starts at zero or below never reaches
		// Exploding through touches.
		destructibleGPE.TouchCount--;
		if(destructibleGPE.TouchCount == 0)
		{
			DestructibleGPEStatemachine.TransitionTo("Exploding");
		}
		else
		{
			destructibleGPE.SpawnFx(destructibleGPE.spawnOnTouch);
		}

		base.Enter ();
	}
	/// <summary>
	/// Logic called every frame, inside Update.
	/// </summary>
	public override void UpdateState ()
	{
		// Returns to Idle once the touch animation finishes; a new touch or hit restarts it
		// through a transition.
		destructibleGPE.TouchingAnimation(Time.deltaTime);

		if(destructibleGPE.IsAnimationEnded())
		{
			DestructibleGPEStatemachine.TransitionTo("Idle");
			return;
		}

		base.UpdateState ();
	}


	/// <summary>
	/// Received a GPE message from the StateMachine class.
	/// The logic to be called when the GameObject receive a message.
	/// </summary>
	/// <param name="enumValue">Enum value.</param>
	/// <param name="value">Value.</param>
	public override void ReceiveMessage (System.Enum enumValue, object value = null)
	{
		base.ReceiveMessage (enumValue, value);

		switch ((DestructibleGpeMessage)enumValue)
		{

		// Hits take over at once, even in the middle of a touch animation.
		case DestructibleGpeMessage.Hited :
			DestructibleGPEStatemachine.TransitionTo("Hit");
			break;

		case DestructibleGpeMessage.Touched :
			DestructibleGPEStatemachine.TransitionTo("Touched");
			break;

		}

	}
}
