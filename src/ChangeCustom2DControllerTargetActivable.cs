/*
 * Copies a chosen subset of inspector values onto a Custom2DController when this activable fires.
 * Each setting is a pair: a change flag and a new value, and only flagged values are written.
 * OnEnable registers callbacks for GameObject entries, which look up the controller, and for
 * direct Custom2DController entries. Both lead through ActivateTransform, which skips a missing
 * controller, into the static ApplyChanges, which other code can also call with any instance of
 * this class. The activated flag is never read, so activation and deactivation write the same
 * values.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/ChangeCustom2DControllerTargetActivable")]
public class ChangeCustom2DControllerTargetActivable : ReferenceActivable
{
	/// <summary>
	/// Reference appears among the compatible types, but this class registers no callback for it.
	/// </summary>
	private static readonly Type[] compatibleTypes = new Type[3]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(Custom2DController)
	};

	[Space]
	[Tooltip("Visible by anything (enemies, camera, lumes ...)")]
	public bool changeInvisible;

	[ShowOnCondition("changeInvisible", false)]
	public bool newInvisible;

	[Space]
	[Tooltip("When true, will still be hit but never die")]
	public bool changeCanDie;

	[ShowOnCondition("changeCanDie", false)]
	public bool newCanDie;

	[Space]
	[Tooltip("Will be or not targeted by enemies")]
	public bool changeGenerateFightZones;

	[ShowOnCondition("changeGenerateFightZones", false)]
	public bool newGenerateFightZones;

	[Space]
	[Tooltip("Will be or not able to use inputs")]
	public bool changeEnableInputs;

	[ShowOnCondition("changeEnableInputs", false)]
	public bool newEnableInput;

	[Space]
	[Tooltip("Will be or not able to use inputs, even after set enableInputToTrue")]
	public bool changeWillNeverMove;

	[ShowOnCondition("changeWillNeverMove", false)]
	public bool newWillNeverMove;

	[Space]
	[Tooltip("Will enable/disable physic collider")]
	public bool changeEnablePhysicColliders;

	[ShowOnCondition("changeEnablePhysicColliders", false)]
	public bool newPhysicColliders;

	[Space]
	[Tooltip("Will enable/disable characterCollider")]
	public bool changeUseCharacterCollider;

	[ShowOnCondition("changeUseCharacterCollider", false)]
	public bool newUseCharacterCollider;

	[Space]
	[Tooltip("Will enable/disable GroundCheck")]
	public bool changeEnableGroundCheck;

	[ShowOnCondition("changeEnableGroundCheck", false)]
	public bool newGroundCheck;

	[Space]
	[Tooltip("Will enable/disable DamageReceiver")]
	public bool changeEnableDamageReceiver;

	[ShowOnCondition("changeEnableDamageReceiver", false)]
	public bool newDamageReceiver;

	[Space]
	[Tooltip("Will change customGravity")]
	public bool changeGravity;

	[ShowOnCondition("changeGravity", false)]
	public float newGravity;

	[Space]
	[Tooltip("Will change the X force applied by magicbox during animation")]
	public bool changeAnimationForceX;

	[ShowOnCondition("changeAnimationForceX", false)]
	public float newAnimationForceX;

	[Space]
	[Tooltip("Will change the Y force applied by magicbox during animation")]
	public bool changeAnimationForceY;

	[ShowOnCondition("changeAnimationForceY", false)]
	public float newAnimationForceY;

	[Space]
	[Tooltip("Will change the Walk Speed")]
	public bool changeWalkSpeed;

	[ShowOnCondition("changeWalkSpeed", false)]
	public float newWalkSpeed;

	[Space]
	[Tooltip("Will change Run Speed")]
	public bool changeRunSpeed;

	[ShowOnCondition("changeRunSpeed", false)]
	public float newRunSpeed;

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		// GetComponent yields null when the GameObject has no Custom2DController, and
		// ActivateTransform then does nothing.
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateTransform(activated, ((GameObject)reference).GetComponent<Custom2DController>());
		};
		activationCallbacks[typeof(Custom2DController)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateTransform(activated, (Custom2DController)reference);
		};
		base.OnEnable();
	}

	private void ActivateTransform(bool activated, Custom2DController toChange)
	{
		// This comparison uses Unity's overloaded equality, so a destroyed controller is also
		// skipped.
		if (!(toChange == null))
		{
			ApplyChanges(this, toChange);
		}
	}

	public static void ApplyChanges(ChangeCustom2DControllerTargetActivable activable, Custom2DController toChange)
	{
		if (activable.changeInvisible)
		{
			toChange.Invisible = activable.newInvisible;
			// Only for players or controlled characters is RefreshPlayerList sent after the
			// visibility change; other characters change without any message.
			if (toChange.isPlayer || toChange.isControlled)
			{
				EventManager.SendMessage(toChange, CustomMessage.RefreshPlayerList);
			}
		}
		if (activable.changeCanDie)
		{
			toChange.canDie = activable.newCanDie;
		}
		if (activable.changeGenerateFightZones)
		{
			toChange.GenerateFightZones = activable.newGenerateFightZones;
			// The same message follows a fight-zone change, under the same player-or-controlled
			// condition as the visibility block.
			if (toChange.isPlayer || toChange.isControlled)
			{
				EventManager.SendMessage(toChange, CustomMessage.RefreshPlayerList);
			}
		}
		if (activable.changeEnableInputs)
		{
			toChange.EnableInputs = activable.newEnableInput;
		}
		if (activable.changeWillNeverMove)
		{
			toChange.WillNeverMove = activable.newWillNeverMove;
		}
		if (activable.changeEnablePhysicColliders)
		{
			if (activable.newPhysicColliders)
			{
				// Every physics collider is turned on.
				toChange.EnableAllPhysCol(true);
			}
			else
			{
				toChange.DisableAllPhysCol();
			}
		}
		if (activable.changeEnableGroundCheck)
		{
			if (activable.newGroundCheck)
			{
				toChange.EnableGroundCheck();
			}
			else
			{
				toChange.DisableGroundCheck();
			}
		}
		if (activable.changeEnableDamageReceiver)
		{
			if (activable.newDamageReceiver)
			{
				toChange.ActivateDamageReceiver();
			}
			else
			{
				toChange.DesactivateDamageReceiver();
			}
		}
		if (activable.changeGravity)
		{
			// GravityChange is called before the new CustomGravity value is written.
			toChange.GravityChange();
			toChange.CustomGravity = activable.newGravity;
		}
		if (activable.changeAnimationForceX)
		{
			toChange.animationForceXValue = activable.newAnimationForceX;
		}
		if (activable.changeAnimationForceY)
		{
			toChange.animationForceYValue = activable.newAnimationForceY;
		}
		if (activable.changeWalkSpeed)
		{
			toChange.walkSpeed = activable.newWalkSpeed;
		}
		if (activable.changeRunSpeed)
		{
			toChange.runSpeed = activable.newRunSpeed;
		}
		// The character-collider setting is handled last, so this early return only skips that
		// block; every earlier change has already been applied.
		if (!activable.changeUseCharacterCollider)
		{
			return;
		}
		// Only AI2DController and PlayerControllerCustom are handled; for any other controller
		// type the collider setting is ignored.
		if (toChange is AI2DController)
		{
			AI2DController aI2DController = (AI2DController)toChange;
			if (activable.newUseCharacterCollider)
			{
				aI2DController.ApplyCharacterCollision();
			}
			else
			{
				aI2DController.RevertCharacterCollision();
			}
		}
		else if (toChange is PlayerControllerCustom)
		{
			PlayerControllerCustom playerControllerCustom = (PlayerControllerCustom)toChange;
			// Unlike the AI branch, the player branch passes the flag straight through instead of
			// choosing between two methods.
			playerControllerCustom.EnableCharacterCollider(activable.newUseCharacterCollider);
		}
	}
}
