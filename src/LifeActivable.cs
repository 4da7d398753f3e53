/*
 * Changes the health of a HealthManagerGeneric reached directly, through a CustomBehavior's
 * HealthManager, or through the CustomBehavior on a GameObject. type picks damage, heal or setting
 * life to value. The activated flag is ignored, so deactivation applies the same change. Damage is
 * skipped when the controller's Fight cannot receive damages, unless
 * forceEvenIfCannotReceiveDamage is set.
 */
using Magic.Helpers;
using System;
using UnityEngine;
using UnityEngine.Serialization;

	[AddComponentMenu("Activable/LifeActivable")]
	public class LifeActivable : ReferenceActivable {

		public enum LifeActivableType {
			ApplyDamage,
			ApplyHeal,
			SetLifeTo
		}

		[Space]
		[CustomToolTip(true,"LifeActivableDesc", 20f)]
		public LifeActivableType type;

        [ShowOnCondition("type", typeof(LifeActivableType), LifeActivableType.ApplyDamage, false)]
        public bool forceEvenIfCannotReceiveDamage;

		/// <summary>
		/// Data saved under damageToApply still loads into this field. It is the damage, heal
		/// amount or target life depending on type.
		/// </summary>
		[FormerlySerializedAs("damageToApply")]
		public float value = 1;

		private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(Reference),
			typeof(HealthManagerGeneric),
            typeof(CustomBehavior)
		};

		public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

		public override void OnEnable() {
			activationCallbacks[typeof(HealthManagerGeneric)] = (activated, reference) => ApplyDamage(activated, reference as HealthManagerGeneric);
			activationCallbacks[typeof(GameObject)] = (activated, reference) => ApplyDamage(activated, (reference as GameObject).GetComponent<CustomBehavior>().HealthManager);
            activationCallbacks[typeof(CustomBehavior)] = (activated, reference) => ApplyDamage(activated, (reference as CustomBehavior).HealthManager);

			base.OnEnable();
		}

		public void ApplyDamage (bool activated, HealthManagerGeneric reference) {
			if (reference == null) {
				return;
			}
			
			switch (type) {
			case LifeActivableType.ApplyDamage:
				// The check applies only to references that are HealthManager; other health
				// managers take the damage without it.
				if (!forceEvenIfCannotReceiveDamage && reference is HealthManager) 
                {
                    var health = (HealthManager)reference;
                    if (health && health.controller && health.controller.Fight && !health.controller.Fight.CanReceiveDamages )
                    { 
                         break;
                    }
                }
                // This component's own GameObject is passed as the damage source.
                reference.ApplyDamage(value,gameObject);
                break;
			case LifeActivableType.ApplyHeal:
				reference.ApplyHeal(value);
				break;
			case LifeActivableType.SetLifeTo:
				reference.SetLifeTo(value);
				break;
			}
		}

	}
