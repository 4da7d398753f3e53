/*
 * Runs the one-time destruction effects of a destructible object on entry, then plays its
 * explosion animation each frame and moves to "Dead" once it ends. On entry it shakes the camera,
 * spawns FX, vibrates the last attacker's controller, may drop collectibles, fires a sound, starts
 * the physical debris, hides the visuals and notifies the PlayMaker receivers.
 */
using UnityEngine;

public class ExplodingDestructibleGPEState : DestructibleGPEState
{
	private const string evtLog_Destroyed = "Destructible Destroy";
	/// <summary>
	/// Initialize your state.
	/// </summary>
	public ExplodingDestructibleGPEState ()
	{

	}

	public override void Enter ()
	{
		destructibleGPE.AnimationTime = 0;
		ShakeCam.ShakeCamInstance.StartCamShake(destructibleGPE.shakeCamIntensity);
		destructibleGPE.SpawnFx(destructibleGPE.spawnOnDestroy);
		if(destructibleGPE.LastAttacker && destructibleGPE.LastAttacker.PlayerInput != null)
		{
			Vibration.StartVibration(destructibleGPE.joystickVibrationTypeOnDestroy, destructibleGPE.LastAttacker.PlayerInput);
		}

		if(destructibleGPE.MainCollider)
			destructibleGPE.MainCollider.enabled = false;

		if(destructibleGPE.enableCollectible)
		{
			for(int i = 0; i < destructibleGPE.collectibleMultiplier ; i ++)
			{
				// Each of the collectibleMultiplier rolls drops one collectible with probability
				// CollectibleRatio. A second roll picks life when it is below
				// lifeManaCollectibleRatio, and mana otherwise. For example, a multiplier of 3 and
				// a ratio of 0.5 give 1.5 drops on average.
				if( Random.value <= GlobalGameParam.singleton.CollectibleRatio)
				{
					destructibleGPE.SpawnFx( Random.value < GlobalGameParam.singleton.lifeManaCollectibleRatio ? GlobalGameParam.singleton.lifeCollectible : GlobalGameParam.singleton.manaCollectible );
				}
			}
		}

		if(destructibleGPE.soundWhenDestroyed != string.Empty)
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(destructibleGPE.soundWhenDestroyed, destructibleGPE.gameObject, evtLog_Destroyed);
		
		destructibleGPE.StartPhysicalPart();

		destructibleGPE.visualRoot.gameObject.SetActive(false);
		destructibleGPE.isVisualVisible = false;

		for(int i = 0; i < destructibleGPE.fsmDestroyReceivers.Length ; i ++ )
		{
			PlayMakerUtils.SendEventToGameObject(null, destructibleGPE.fsmDestroyReceivers[i], destructibleGPE.playMakerEvent);
		}

		destructibleGPE.IsExplosible = false;
		base.Enter ();
	}
	/// <summary>
	/// Logic called every frame, inside Update.
	/// </summary>
	public override void UpdateState ()
	{
		destructibleGPE.ExplosedAnimation(Time.deltaTime);

		if(destructibleGPE.IsAnimationEnded())
		{
			DestructibleGPEStatemachine.TransitionTo("Dead");
			return;
		}

		base.UpdateState ();
	}
}
