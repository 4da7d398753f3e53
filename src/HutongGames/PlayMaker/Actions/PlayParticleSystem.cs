/*
 * Starts the ParticleSystem on the owner object once on entry, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Particles")]
	[Tooltip("Starts playing the specified particle system.")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class PlayParticleSystem : ComponentAction<ParticleSystem>
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		public PlayParticleSystem()
		{
		}
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			// Play is reached only when the ComponentAction cache check succeeds for this object;
			// otherwise the action just finishes.
			if (UpdateCache(go))
			{
				var part = go.GetComponent<ParticleSystem> ();
				part.Play();
				
				
			}
			Finish ();
		}
		



	}
}
