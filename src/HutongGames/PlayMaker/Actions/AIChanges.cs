/*
 * Overrides up to three tuning values on the PlayerIA component of the controller object, then
 * finishes at once. Each change happens only when its toggle is set and true. The two float
 * changes also need their new value to be set, while the attack choices enum applies as soon as
 * its toggle is on.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Change AI data.")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class AIChanges : ComponentAction<PlayerIA>
	{
		[RequiredField]
		[CheckForComponent(typeof(PlayerIA))]
		public FsmOwnerDefault controllerObject;

		public FsmBool changeAttackChoices;
		public PlayerIA.AttackChoices newAttackChoices;
		public FsmBool changeMinimumRatioGoPowerUp;
		public FsmFloat newMinimumRatioGoPowerUp;
		public FsmBool changeTimeBetweenAttacks;
		public FsmFloat newTimeBetweenAttacks;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(controllerObject);
			// If the object or its PlayerIA can't be resolved, nothing changes, but the action
			// still finishes below.
			if (UpdateCache(go))
			{
				PlayerIA playerIA = go.GetComponent<PlayerIA>();

				if (playerIA)
				{
					if (!changeAttackChoices.IsNone)
					{
						if (changeAttackChoices.Value)
						{
							playerIA.attackChoices = newAttackChoices;
						}
					}
					if (!changeMinimumRatioGoPowerUp.IsNone)
					{
						if (changeMinimumRatioGoPowerUp.Value)
						{
							if (!newMinimumRatioGoPowerUp.IsNone)
							{
								playerIA.minRatioGoPowerUp = newMinimumRatioGoPowerUp.Value;
							}
						}
					}
					if (!changeTimeBetweenAttacks.IsNone)
					{
						if (changeTimeBetweenAttacks.Value)
						{
							if (!newTimeBetweenAttacks.IsNone)
							{
								// The time between attacks is written to timeBetweenCombos.
								playerIA.timeBetweenCombos = newTimeBetweenAttacks.Value;
							}
						}
					}
				}
			}
			Finish();
		}
	}
}
