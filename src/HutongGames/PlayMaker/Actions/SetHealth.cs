/*
 * Damages, heals or sets the life of the HealthManager on the target's CustomBehavior. value is
 * used as an absolute amount or, with isRatio, as a fraction of maxLife. The change runs once in
 * OnEnter and is followed by Finish.
 */
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[Tooltip("Heal, apply damage or directly set life points of a controller")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetHealth : ComponentAction<CustomBehavior>
	{
		public enum LifeActivableType { ApplyDamage, ApplyHeal, SetLifeTo }

		[RequiredField]
		public FsmGameObject controllerObject;

		public LifeActivableType type;

        public bool ignoreCantReceiveDmg;
        public bool canUpdrageMaxLife;

        /// <summary>
        /// With isRatio, amounts are value times maxLife; for example, 0.25 with a maxLife of 40
        /// gives 10.
        /// </summary>
        public bool isRatio;

		public float value = 1f;

        


		public override void OnEnter()
		{
			ApplyLifeChanges ();
			Finish ();
		}

		public void ApplyLifeChanges()
		{
			GameObject go = controllerObject.Value;
			// Leaves without any change when UpdateCache fails for the object; the component is
			// then looked up again directly.
			if (!UpdateCache(go))
            {
				return;
            }

            HealthManager lifeManager = go.GetComponent<CustomBehavior>().HealthManager;
            if(lifeManager == null)
            {
                return;
            }

            
			switch (type)
			{
				case LifeActivableType.ApplyDamage:
                    if (ignoreCantReceiveDmg)
                    {
                        lifeManager.ApplyDamage(isRatio ? value * lifeManager.maxLife : value, go);
                    }
                    else
                    {
                        // Damage is skipped only when the controller has a Fight component whose
                        // CanReceiveDamages is false; a missing controller or Fight still takes
                        // damage. go is passed as the damage source.
                        if(!(lifeManager != null && lifeManager.controller != null && lifeManager.controller.Fight != null && !lifeManager.controller.Fight.CanReceiveDamages))
                        {
                            lifeManager.ApplyDamage(isRatio ? value * lifeManager.maxLife : value, go);
                        }
                    }
                    break;
				case LifeActivableType.ApplyHeal:
                    if (canUpdrageMaxLife)
                    {
                        // With canUpdrageMaxLife, maxLife is raised to fit current life plus the
                        // heal. For example, with isRatio, value 0.5, maxLife 10 and life 8: 5 + 8
                        // = 13 becomes maxLife, and the heal is then computed from the new maximum
                        // as 6.5.
                        if (lifeManager.maxLife < ((isRatio ? value * lifeManager.maxLife : value) + lifeManager.CurrentLife))
                        {
                            lifeManager.maxLife = ((isRatio ? value * lifeManager.maxLife : value) + lifeManager.CurrentLife);
                        }
                    }
                    lifeManager.ApplyHeal(isRatio ? value * lifeManager.maxLife : value); 
                    break;
				case LifeActivableType.SetLifeTo:
                    if(canUpdrageMaxLife)
                    {
                        // With isRatio off, for example value 50 and maxLife 40, maxLife becomes
                        // 50 before life is set to 50.
                        if(lifeManager.maxLife < value)
                        {
                            lifeManager.maxLife = isRatio ? value * lifeManager.maxLife : value;
                        }
                    }
					lifeManager.SetLifeTo(isRatio ? value * lifeManager.maxLife : value); 
					break;
			}

        }
	}
}
