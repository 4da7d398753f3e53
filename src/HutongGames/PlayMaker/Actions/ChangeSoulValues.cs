/*
 * Applies or reverts a set of Rigidbody2D overrides on a SoulReferences. The soul is found on the
 * owner directly when the owner is tagged Soul, or else through the owner's
 * PlayerControllerCustom.underworldSoul. The soul keeps a copy of the applied values and an
 * overridedValues flag, so a later run with enable off can undo them.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Physic")]
	[Tooltip("Change Soul Values")]
	public class ChangeSoulValues : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The Player that have the Soul")]
		public FsmOwnerDefault gameObject;
		
		
		public bool enable;
		

		
		//change gravity scale and drag
		public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newValuesOnActivation;

		public bool changeRatioForceFromPlayer;
		public float newRatioForceFromPlayer;
		
		SoulReferences soul;
		public ChangeSoulValues()
		{
		}
		
		
		public override void OnEnter()
		{
			GameObject player = Fsm.GetOwnerDefaultTarget (gameObject);

			if (player == null) {
				Finish ();
				return;
			}
			
			if (player.CompareTag ("Soul")) {
				
				soul = player.GetComponent<SoulReferences> ();
			}
			else {

				PlayerControllerCustom myCharacter = player.GetComponent<PlayerControllerCustom> ();

				if (myCharacter == null || myCharacter.underworldSoul == null) {
					Finish();
					return;
				}
				
				
				soul = myCharacter.underworldSoul;
			}


			if (soul)
			{
				if (enable) {
					// The flag stops a second enabling run from stacking changes on top of ones
					// already applied.
					if (!soul.overridedValues) {
						soul.overridedValues = true; 
						newValuesOnActivation.ApplyChanges (soul.rigid);
						
						soul.newRigidValuesOnActivation = new ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues (newValuesOnActivation);
						
						if (changeRatioForceFromPlayer)
							soul.currentForceFromPlayerRatio = newRatioForceFromPlayer;
					}
					
				} else {
					
					
					soul.overridedValues = false; 

					// The revert step is skipped when no copy was stored, though the flag is still
					// cleared.
					if (soul.newRigidValuesOnActivation != null){
						soul.newRigidValuesOnActivation.RevertLastChanges (soul.rigid);
						soul.newRigidValuesOnActivation = null;
					}
					
				}

			}



			Finish();
		}

	}	
}
