/*
 * Moves the damage receiver and all attack colliders of the first Custom2DController on the target
 * or its children onto the player or the enemy layer pair. Layer names are looked up with
 * LayerMask.NameToLayer on each use. Missing colliders are skipped, and Finish is always called.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [Tooltip("Change Fight collider and damage receiver to type (player/enemy). Also change powerup and charged attack")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetFightColliderLayers : FsmStateAction
    {
        public enum LayerType { Player, Enemy }

        [RequiredField]
        public FsmOwnerDefault target;

        public LayerType type;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(target);
            if (go != null)
            {
                Custom2DController controller = go.GetComponentInChildren<Custom2DController>();
                if (controller != null)
                {
                    string damageReceiverLayer = string.Empty;
                    string fightLayer = string.Empty;

                    // Each enum value sets both names, because the receiver and the attack
                    // colliders go on different layers.
                    switch (type)
                    {
                        case LayerType.Player:
                            damageReceiverLayer = "PlayerDamageReceiver";
                            fightLayer = "PlayerFightCollider";
                            break;
                        case LayerType.Enemy:
                            damageReceiverLayer = "EnemyDamageReceiver";
                            fightLayer = "DamageToPlayer";
                            break;
                    }

                    if (controller.damageReceiverCollider)
                    {
                        controller.damageReceiverCollider.gameObject.layer = LayerMask.NameToLayer(damageReceiverLayer);
                    }

                    // The main attack, special attack and additional colliders all receive the
                    // same fight layer.
                    if(controller.Fight2D && controller.Fight2D.attackColliders.attackCol)
                    {
                        controller.Fight2D.attackColliders.attackCol.gameObject.layer = LayerMask.NameToLayer(fightLayer);
                    }

                    if (controller.Fight2D && controller.Fight2D.attackColliders.specialAttackCol)
                    {
                        controller.Fight2D.attackColliders.specialAttackCol.gameObject.layer = LayerMask.NameToLayer(fightLayer);
                    }

                    if(controller.Fight2D && controller.Fight2D.attackColliders.additionnalAttackColliders != null)
                    {
                        // Null entries, and entries without an attackCol, are skipped without
                        // stopping the loop.
                        foreach(AdditionnalAttackCollider add in controller.Fight2D.attackColliders.additionnalAttackColliders)
                        {
                            if(add != null && add.attackCol != null)
                            {
                                add.attackCol.gameObject.layer = LayerMask.NameToLayer(fightLayer);
                            }
                        }
                    }
                }
            }
            Finish();
        }
    }
}
