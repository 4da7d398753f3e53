/*
 * Each frame after its cooldown runs out, an enemy checks its own state tags and grounding, looks
 * for a spawned player inside a box around it that turns with its sprite facing, then checks that
 * player's grounding and state tags. If every gate passes, it sends its state machine either to
 * "Attack" with a fixed attack set and index or to a configured state. Update runs the gates in
 * order. RespectPosition picks the first player in range and hands it back through a ref
 * parameter. Triggers restarts the cooldown and performs the transition.
 */
using VelveTec;
using UnityEngine;

public class AttackWhenPlayerNear : MonoBehaviour
{
	public enum AtkTypeToTrigger
	{
		Normal,
		GoToState
	}

	public enum StateTestType
	{
		OnlyInState,
		OnlyNotInState
	}

	[Header("Links")]
	public AI2DController controller;

	public AttackWhenPlayerNear.StateTestType stateTestType;

	[StateName]
	public string[] stateDoNotTrigger;

	[StateName]
	public string[] onlyTriggerInThisStates;

	public float cooldown;

	[Header("Trigger")]
	public float forwardRange = 5f;

	public float backwardRange = 5f;

	public float upRange = 20f;

	public float downRange = 1f;

	public bool onlyGrounded = true;

	[Header("Attack")]
	public AttackWhenPlayerNear.AtkTypeToTrigger atkTypeToTrigger;

	public int attackIndex = -1;

	public EnemyAttackSetType attackSet;

	[StateName]
	public string stateToGo;

	[Header("Player Target Condition")]
	public bool onlyPlayerGrounded;

	public bool onlyPlayerNotGrounded;

	public AttackWhenPlayerNear.StateTestType playerTargetStateTestType = AttackWhenPlayerNear.StateTestType.OnlyNotInState;

	[StateName]
	public string[] playerTargetStateDoNotTrigger;

	[StateName]
	public string[] playerTargetOnlyTriggerInThisStates;

	private float currentCooldown;

	private void Update()
	{
		// While the countdown is positive no other test runs. With cooldown 0 the checks run on
		// every frame.
		if (this.currentCooldown > 0f)
		{
			this.currentCooldown -= Time.deltaTime;
			return;
		}
		// The enemy must exist, be alive and have a state machine. It must also be grounded,
		// unless onlyGrounded is off.
		if (this.controller && !this.controller.IsDead && (!this.onlyGrounded || this.controller.GetIsGrounded()) && this.controller.stateMachine)
		{
			// blocked being true means "do not trigger"; each later test can only set it, never
			// clear it, except the OnlyInState lists, which start true.
			bool blocked = false;
			if (this.stateTestType == AttackWhenPlayerNear.StateTestType.OnlyNotInState)
			{
				for (int i = 0; i < this.stateDoNotTrigger.Length; i++)
				{
					if (this.controller.stateMachine.ActiveTags[this.stateDoNotTrigger[i]])
					{
						blocked = true;
						break;
					}
				}
			}
			else if (this.stateTestType == AttackWhenPlayerNear.StateTestType.OnlyInState)
			{
				// With OnlyInState an empty list blocks triggering entirely, since no tag can
				// clear blocked.
				blocked = true;
				for (int j = 0; j < this.onlyTriggerInThisStates.Length; j++)
				{
					if (this.controller.stateMachine.ActiveTags[this.onlyTriggerInThisStates[j]])
					{
						blocked = false;
						break;
					}
				}
			}
			Custom2DController custom2DController = null;
			// Position is tested only once the enemy's own state tests have passed. On success,
			// custom2DController holds the first player in range.
			if (!blocked && this.RespectPosition(ref custom2DController))
			{
				if (custom2DController)
				{
					// If both onlyPlayerGrounded and onlyPlayerNotGrounded are set, every player
					// is blocked: an airborne one fails the first test and a grounded one fails
					// the second.
					if (this.onlyPlayerGrounded && !custom2DController.GetIsGrounded())
					{
						blocked = true;
					}
					else if (this.onlyPlayerNotGrounded && custom2DController.GetIsGrounded())
					{
						blocked = true;
					}
					if (!blocked)
					{
						if (this.playerTargetStateTestType == AttackWhenPlayerNear.StateTestType.OnlyNotInState)
						{
							// These loops do not break, but the outcome matches the enemy-state
							// loops: any listed tag blocks, and in OnlyInState any listed tag
							// clears the block.
							for (int k = 0; k < this.playerTargetStateDoNotTrigger.Length; k++)
							{
								if (custom2DController.stateMachine.ActiveTags[this.playerTargetStateDoNotTrigger[k]])
								{
									blocked = true;
								}
							}
						}
						else if (this.playerTargetStateTestType == AttackWhenPlayerNear.StateTestType.OnlyInState)
						{
							blocked = true;
							for (int l = 0; l < this.playerTargetOnlyTriggerInThisStates.Length; l++)
							{
								if (custom2DController.stateMachine.ActiveTags[this.playerTargetOnlyTriggerInThisStates[l]])
								{
									blocked = false;
								}
							}
						}
					}
				}
				if (!blocked)
				{
					// The found player is passed on, but only GoToState uses it.
					this.Triggers(custom2DController);
				}
			}
		}
	}

	/// <summary>
	/// Vertical window is strictly between y - downRange and y + upRange. Forward reach lies on the
	/// side the sprite faces (direction &gt;= 0 means +x). For example, an enemy at x=10 facing
	/// left with forwardRange 5 and backwardRange 2 accepts players with x in (5, 12). Players are
	/// tried in SpawnedPlayers order, and the first match wins. When there is no match, target is
	/// left untouched and false is returned.
	/// </summary>
	private bool RespectPosition(ref Custom2DController target)
	{
		bool result = false;
		for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
		{
			if (PlayerNetSpawner.SpawnedPlayers[i])
			{
				Vector3 position = PlayerNetSpawner.SpawnedPlayers[i].GetPosition();
				if (position.y > -this.downRange + this.controller.GetPosition().y && position.y < this.upRange + this.controller.GetPosition().y)
				{
					if (this.controller.GetSpriteDirection() >= 0f)
					{
						if (position.x < this.controller.GetPosition().x + this.forwardRange && position.x > this.controller.GetPosition().x - this.backwardRange)
						{
							target = PlayerNetSpawner.SpawnedPlayers[i];
							result = true;
							break;
						}
					}
					else if (position.x > this.controller.GetPosition().x - this.forwardRange && position.x < this.controller.GetPosition().x + this.backwardRange)
					{
						target = PlayerNetSpawner.SpawnedPlayers[i];
						result = true;
						break;
					}
				}
			}
		}
		return result;
	}

	private void Triggers(Custom2DController target)
	{
		if (this.controller && this.controller.stateMachine)
		{
			// The cooldown restarts before the transition, whichever attack type is chosen.
			this.currentCooldown = this.cooldown;
			if (this.atkTypeToTrigger != AttackWhenPlayerNear.AtkTypeToTrigger.Normal)
			{
				if (this.atkTypeToTrigger == AttackWhenPlayerNear.AtkTypeToTrigger.GoToState)
				{
					this.controller.stateMachine.TransitionTo(this.stateToGo, target, false);
				}
			}
			else
			{
				AttackStateParam param;
				param.attackIndex = this.attackIndex;
				// The enum value is passed as a plain integer set index, and attackIndex is passed
				// as configured, including its default -1.
				param.attackSetIndex = (int)this.attackSet;
				param.randomChoose = false;
				this.controller.stateMachine.TransitionTo("Attack", param, false);
			}
		}
	}
}
