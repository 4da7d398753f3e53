/*
 * Pushes every Rigidbody2D whose collider lies within a circle away from the circle's center. The
 * force falls linearly to zero at the radius, and an optional upward push can be added. Runs once
 * on entry, or with everyFrame on every physics step, since preprocessing turns on FixedUpdate
 * handling for the FSM.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategoryAttribute(ActionCategory.Physics)]
	[TooltipAttribute ("Applies an explosion Force to all Game Objects with a Rigid Body inside a Radius.")]
	public class Explosion2D : FsmStateAction
	{
		[RequiredField]
		[TooltipAttribute ("The world position of the center of the explosion.")]
		public FsmVector3 center;
		
		[RequiredField]
		[TooltipAttribute ("The strength of the explosion.")]
		public FsmFloat force;
		
		[RequiredField]
		[TooltipAttribute ("The radius of the explosion. Force falls of linearly with distance.")]
		public FsmFloat radius;
		
		[TooltipAttribute ("Applies the force as if it was applied from beneath the object. This is useful since explosions that throw things up instead of pushing things to the side look cooler. A value of 2 will apply a force as if it is applied from 2 meters below while not changing the actual explosion position.")]
		public FsmFloat upwardsModifier;
		
		[TooltipAttribute ("The type of force to apply.")]
		public ForceMode2D forceMode;
		
		[UIHint (UIHint.Layer)]
		[TooltipAttribute ("Layers to effect.")]
		public FsmInt[] layerMask;
		
		[TooltipAttribute ("Invert the mask, so you effect all layers except those defined above.")]
		public FsmBool invertMask;
		
		[TooltipAttribute ("Repeat every frame while the state is active.")]
		public bool everyFrame;


		public override void Reset ()
		{

			center = null;
			upwardsModifier = 0f;
			forceMode = ForceMode2D.Force;
			everyFrame = false;
		}
		
		public override void OnPreprocess ()
		{
			Fsm.HandleFixedUpdate = true;
		}

		public override void OnEnter ()
		{
			DoExplosion ();

			// Without everyFrame the action finishes here, so OnFixedUpdate does not run it again.
			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnFixedUpdate ()
		{
			DoExplosion ();
		}
		
		void DoExplosion ()
		{
			var layers = ActionHelpers.LayerArrayToLayerMask (layerMask, invertMask.Value);

			Collider2D[] hitColliders = Physics2D.OverlapCircleAll(center.Value, radius.Value, layers);
			// A body with several colliders in the circle is pushed once per collider found.
			foreach (Collider2D hit in hitColliders){
				Rigidbody2D rb = hit.attachedRigidbody;
				
				if (rb != null){
					
					this.AddExplosionForce(rb, force.Value, center.Value, radius.Value, upwardsModifier.Value, forceMode);
				}

			}
		}
			
		
		void AddExplosionForce(Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier, ForceMode2D forceMode)
		{
			// dir keeps any z difference, which counts in the falloff distance and the
			// normalization; AddForce then drops the z part of the force.
			var dir =  body.transform.position - explosionPosition;
			
			// Example: radius 5 and a body 2 away give wearoff 0.6, so the push is 0.6 times
			// force; at a distance of 5 or more it is zero.
			float wearoff = 1 - (dir.magnitude / explosionRadius);
			Vector3 baseForce = dir.normalized * (wearoff <= 0f ? 0f : explosionForce) * wearoff;
		
			body.AddForce (baseForce, forceMode);
				
			if (upliftModifier != 0)
			{
				// The upward push ignores the body's distance: upliftModifier 2 with radius 5
				// gives 0.6 times force straight up for every body hit.
				var wearoffUp = 1 - (upliftModifier / explosionRadius);
				Vector3 upForce = Vector2.up * explosionForce * (wearoffUp);
				body.AddForce (upForce, forceMode);
			}
		}
	}


}
