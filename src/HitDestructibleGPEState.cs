using UnityEngine;

/// <summary>
/// Entered on each hit; every entry uses up one hit, plays the hit sound and, on the last hit, goes
/// to Exploding.
/// </summary>
public class HitDestructibleGPEState : DestructibleGPEState
{
	const string evtLog_DestructibleHit = "Destructible Hit";

	/// <summary>
	/// Initialize your state.
	/// </summary>
	public HitDestructibleGPEState ()
	{

	}

	public override void Enter ()
	{
		destructibleGPE.AnimationTime = 0;
		destructibleGPE.HitCount--;
		// An empty sound name means no hit sound is fired.
		if(destructibleGPE.soundWhenHit != string.Empty)
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(destructibleGPE.soundWhenHit, destructibleGPE.gameObject, evtLog_DestructibleHit);
		if(destructibleGPE.HitCount == 0)
		{
			DestructibleGPEStatemachine.TransitionTo("Exploding");
		}
		else
		{
			destructibleGPE.SpawnFx(destructibleGPE.spawnOnHit);
			// Rumble only when the last attacker exists and has a controller assigned.
			if(destructibleGPE.LastAttacker && destructibleGPE.LastAttacker.PlayerInput != null)
			{
				Vibration.StartVibration(destructibleGPE.joystickVibrationTypeOnHit, destructibleGPE.LastAttacker.PlayerInput);
			}
		}
		base.Enter ();
	}
	/// <summary>
	/// Logic called every frame, inside Update.
	/// </summary>
	public override void UpdateState ()
	{
		destructibleGPE.HitAnimation(Time.deltaTime);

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

		case DestructibleGpeMessage.Hited :

			DestructibleGPEStatemachine.TransitionTo("Hit");
			break;
		
		case DestructibleGpeMessage.Touched :

			// A touch only cuts into the hit animation after half of touchDuration has passed, so
			// for a touchDuration of 0.4 a touch counts only after 0.2.
			if(destructibleGPE.AnimationTime > destructibleGPE.touchDuration * 0.5f)
				DestructibleGPEStatemachine.TransitionTo("Touched");

			break;
		
		}

	}
}
