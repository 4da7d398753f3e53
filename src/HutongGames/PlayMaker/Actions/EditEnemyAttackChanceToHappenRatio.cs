/*
 * Sets chanceToHappenRatio on chosen attacks of the EnemyFight component of one or more objects,
 * once on enter, then finishes. For each target, every RatioInfo picks an attack set by exact name
 * and an attack by its index in that set's attacks array.
 */
using System.Linq;
using System;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Edit the chance to happen ratio of enemy attacks
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Edit chance to happen ration properties of the EnemyFight component of a gameObject")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class EditEnemyAttackChanceToHappenRatio : FsmStateAction {
        #region public members

        /// <summary>
        /// One edit. attackSetName is compared by string equality with EnemyAttacksSet.Name, index
        /// selects the attack, and newRatio is the value written.
        /// </summary>
        [Serializable]
        public class RatioInfo {
            public string attackSetName;
            public int index;
            public float newRatio;
        }

        [RequiredField]
        public FsmOwnerDefault[] targetObject;
        public RatioInfo[] attackToEdit;
        #endregion

        #region Actions code
        /// <summary>
        /// The global method that processes the action values in a generic way
        /// </summary>
        public override void OnEnter() {
            foreach (var ownerDefault in targetObject) {
                // Owner entries whose GameObject is set to none are skipped.
                if (ownerDefault.GameObject.IsNone) {
                    continue;
                }
                GameObject targetObject = Fsm.GetOwnerDefaultTarget(ownerDefault);
                EnemyFight enemyFight = targetObject.GetComponent<EnemyFight>();
                
                foreach (var info in attackToEdit) {
                    // When several sets share a name, only the first one is edited.
                    EnemyAttacksSet atSet = enemyFight.attackSets.Where(atSet1 => atSet1.Name == info.attackSetName).FirstOrDefault();

                    // A missing set, or an index at or past the end, skips this edit; for example,
                    // index 3 on a set of 3 attacks is skipped.
                    if (atSet == null || info.index >= atSet.attacks.Length) {
                        continue;
                    }
                    atSet.attacks[info.index].chanceToHappenRatio = info.newRatio;
                }
            }
            base.Finish();
		}
		#endregion
	}
}
