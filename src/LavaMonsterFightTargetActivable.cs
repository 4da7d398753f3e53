/*
 * Applies one of two sets of hit permissions to a LavaMonsterFight found on or under a referenced
 * GameObject. paramOnActivate is used on activation and paramOnDeactivate on deactivation. Each
 * permission is written only when its override flag is set, so values without a set flag stay as
 * they are on the fight.
 */
using Magic.Helpers;
using System;
using UnityEngine;

    [AddComponentMenu("Activable/LightParametersTargetActivable")]
	public class LavaMonsterFightTargetActivable : ReferenceActivable {
		/// <summary>
		/// A value counts only when its paired override flag is true. Defaults are true for players
		/// and false for enemies.
		/// </summary>
		[Serializable]
		public class LavaMonsterFightParametersValues
		{
			[Space]
			public bool overrideCanBeHitByPlayers;
            [ShowOnCondition("overrideCanBeHitByPlayers", false)]
            public bool canBeHitByPlayers = true;

            [Space]
            public bool overrideCanBeHitByEnemies;
            [ShowOnCondition("overrideCanBeHitByEnemies", false)]
            public bool canBeHitByEnemies = false;
        }

		public LavaMonsterFightParametersValues paramOnActivate;
		public LavaMonsterFightParametersValues paramOnDeactivate;

		private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(Reference)
		};

		public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

		public override void OnEnable() {
			activationCallbacks[typeof(GameObject)] = (activated, reference) => ChangeLightParameters(activated, (GameObject)reference);

			base.OnEnable();
		}

		private void ChangeLightParameters(bool activated, GameObject reference) {
			if (reference == null) {
				return;
			}
			// Searches the GameObject and its children; if none is found the call does nothing.
			var lavaMonsterFight = reference.GetComponentInChildren<LavaMonsterFight>();
			if (lavaMonsterFight) {
				if (activated) {
                    ApplyNewParam(paramOnActivate, lavaMonsterFight);                    
				} else {
					ApplyNewParam(paramOnDeactivate, lavaMonsterFight);                    
				}
			}
		}

        /// <summary>
        /// Example: override for players on with value false, and override for enemies off, makes
        /// the fight unhittable by players and leaves its enemy setting untouched.
        /// </summary>
        private void ApplyNewParam(LavaMonsterFightParametersValues parameters, LavaMonsterFight fight)
        {
            if (parameters.overrideCanBeHitByPlayers)
            {
                fight.canBeHitByPlayers = parameters.canBeHitByPlayers;
            }
            if (parameters.overrideCanBeHitByEnemies)
            {
                fight.canBeHitByEnemies = parameters.canBeHitByEnemies;
            }
        }
	}
