/*
 * Resolves who owns a collider object. A FightCollider in the object or its children gives its
 * attachedGameObject. Otherwise a DamageTrigger with an Owner gives that owner's GameObject, and
 * failing both the hierarchy root is used. The result goes to `storeOwner`, and the action
 * finishes right after.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get owner of fightcollider or DamageTrigger. Return root if none of them exist in linked object")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetFightColliderOwner : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject that owns the Collider to check")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject colliderGameObject;

        [RequiredField]
        [Tooltip("the owner output")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeOwner;

        public override void Reset()
        {
            // Clearing both fields makes DoGetOwner take its early-exit branch until they are
            // assigned again.
            colliderGameObject = null;
            storeOwner = null;
        }

        public override void OnEnter()
        {
            DoGetOwner();
        }

        private void DoGetOwner()
        {
            // Any missing input or unusable output logs a message and finishes without writing
            // anything.
            if (colliderGameObject == null || storeOwner == null || colliderGameObject.Value == null || storeOwner.IsNone)
            {
                FsmDebugUtility.Log("linked variables are null in GetFightColliderOwner");
                Finish();
                return;
            }

            var fight = colliderGameObject.Value.GetComponentInChildren<FightCollider>();
            if (fight)
            {
                storeOwner.Value = fight.attachedGameObject;
            }
            else
            {
                var damage = colliderGameObject.Value.GetComponentInChildren<DamageTrigger>();
                // A DamageTrigger without an Owner falls through to the root, just like having no
                // DamageTrigger at all.
                if (damage && damage.Owner)
                {
                    storeOwner.Value = damage.Owner.gameObject;
                }
                else
                {
                    storeOwner.Value = colliderGameObject.Value.transform.root.gameObject;
                }
            }
            Finish();
        }
    }
}
