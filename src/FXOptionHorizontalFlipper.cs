/*
 * Mirrors the effect horizontally to match the character: in the first LateUpdate after activation
 * it decides from the sprite direction or the sign of the x velocity, optionally inverted, whether
 * to flip. FlipStuff negates the x scale of the effect and of each child particle system and
 * mirrors the x offset; deactivation flips back, so a pooled instance returns unflipped.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FXOptionHorizontalFlipper : CharacterFXOption
{
	public enum FlipType
	{
        /// <summary> flip use character scale </summary>
		ControllerDirection,
        /// <summary> flip use speed sign </summary>
		MovementDirection
	}

	public FlipType flipAccordingTo;
	public bool invert = false;

	private bool wasFlipped;
	private bool done;

	private readonly List<ParticleSystem> emitters = new List<ParticleSystem>();

	public override void OnActivation( CustomBehavior cntrlr)
	{
		base.OnActivation( cntrlr);
		wasFlipped = false;
		// Reset on each activation so that a reused instance makes its flip decision again.
		done = false;

		emitters.Clear();
		// Child systems are collected again on every activation.
		emitters.AddRange(FX.GetComponentsInChildren<ParticleSystem>());
	}

	public override void OnDeactivation()
	{
		base.OnDeactivation();
		if(wasFlipped)
			FlipStuff();
	}

	public override void LateUpdate()
	{
		if(done) return;//never need to be called more than once when activating

		done = true;

		if(Controller == null)
			return;

		bool needToBeFlipped = NeedToBeFlipped();

		// Only a change from the current state triggers a flip, since a second flip would undo the
		// first.
		if(needToBeFlipped == wasFlipped)
			return;

		FlipStuff();
		wasFlipped = needToBeFlipped;
	}

	private void FlipStuff()
	{
		if(FX.offset.x != 0)
			FX.transform.position += -FX.offset.x * 2f * Vector3.right;

		Vector3 scale = FX.transform.localScale;
		scale.x = -scale.x;
		FX.transform.localScale = scale;

		foreach(var emitter in emitters)
		{
			scale = emitter.transform.localScale;
			scale.x = -scale.x;
			emitter.transform.localScale = scale;
		}
	}

	private bool NeedToBeFlipped()
	{
		bool needToBeFlipped = flipAccordingTo == FlipType.MovementDirection
			? Controller.RigidB2D.velocity.x < 0f
			: Controller.GetSpriteDirection() < 0f;

		return invert ? !needToBeFlipped : needToBeFlipped;
	}
}
