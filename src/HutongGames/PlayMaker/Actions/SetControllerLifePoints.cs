/*
 * Heals, damages or sets the life of the Custom2DController on the target through its
 * HealthManager. The action finishes immediately in every case, including when the target, value
 * or HealthManager is missing.
 */
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[Tooltip("Will set, add or remove lifepoint from a controller")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetControllerLifePoints : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault gameObject;

		[Tooltip("If checked, value will be added to current life points. Else value will replace current value.")]
		public FsmBool addValue;
		public FsmFloat value;


		public override void OnEnter()
		{
			GameObject target = Fsm.GetOwnerDefaultTarget(gameObject);
			if(target == null || value.IsNone)
			{
				Finish();
				return;
			}
			Custom2DController controller = target.GetComponent<Custom2DController>();
			if(controller == null || controller.HealthManager == null)
            {
                Finish();
                return;
            }

            float currentVal = value.Value;

            // In add mode the sign of value picks the call: a positive value heals, while zero or
            // a negative value applies damage of the absolute amount with no source. For example,
            // -3 deals 3 damage, and 0 applies 0 damage.
            if (!addValue.IsNone && addValue.Value)
			{
				if(currentVal > 0)
					controller.HealthManager.ApplyHeal(Mathf.Abs(currentVal));
				else
					controller.HealthManager.ApplyDamage(Mathf.Abs(currentVal), null);
            }
			else
			{
				
					// Without addValue, value replaces current life as given, including zero or
					// negative numbers.
					controller.HealthManager.SetLifeTo( currentVal);
			}
			Finish();
		}
	}
}
