/*
 * Toggles Physics2D collision between this component's own colliders and those of its references.
 * A referenced GameObject contributes every Collider2D on itself and its children, and each one is
 * paired with every entry in myColliders. Activation passes true to IgnoreCollision and
 * deactivation passes false, which restores contact.
 */
using System;
using UnityEngine;

	[AddComponentMenu("Activable/IgnoreCollisionReferenceActivable")]
    [Serializable]
	public class IgnoreCollisionReferenceActivable : ReferenceActivable {
		[Tooltip("Will Ignore collision between myColliders and colliders in reference on activate, stop ignoring it on Desactivate")]
		public Collider2D[] myColliders;

        private static readonly Type[] compatibleTypes = {
            typeof(GameObject),
            typeof(Reference),
            typeof(Collider2D)
        };

        public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

        public override void OnEnable()
        {
            activationCallbacks[typeof(Collider2D)] =  (activated, reference) => IgnoreCollider(activated, reference as Collider2D );
            activationCallbacks[typeof(GameObject)] =  (activated, reference) => IgnoreCollider(activated, reference as GameObject );

            base.OnEnable();
        }

		public void IgnoreCollider (bool activated, GameObject reference) {
			if (!reference) {
				return;
			}

			foreach(var collider in reference.GetComponentsInChildren<Collider2D>()) 
            {
				IgnoreCollider(activated, collider);
			}
		}

		public void IgnoreCollider(bool activated, Collider2D reference) {
			if (!reference) {
				return;
			}

			foreach (var item in myColliders)
			{
				// Each pair is set separately: 3 colliders in the reference and 2 in myColliders
				// give 6 calls.
				Physics2D.IgnoreCollision(reference, item, activated);    
			}
			
		}

	}
