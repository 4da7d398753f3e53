/*
 * Runs as a PlayMaker action that spawns a named FX either at the target object or at a named bone
 * of its animated character, then finishes. Both paths can skip spawning when the point is off
 * camera. Both can store the spawned FX in an FSM variable and can make the FX keep following
 * something. The at-target path can follow a chosen object, and the bone path can follow the bone
 * through a BoneFollower.
 */
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using Spine.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Spawning")]
    [Tooltip("Spawn chosen FX")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SpawnFX : FsmStateAction
    {
        public enum SpawnType
        {
            OnTarget,
            OnBone,
        }

        public FsmGameObject storeFX;
        [ObjectType(typeof(SpawnType))]
        public FsmEnum spawnType;
        public string fxName = "None";
        [RequiredField]
        public FsmOwnerDefault target;
        public bool followRotation;
        public bool followBonePosition;
        public bool followBoneRotation;
        public FsmGameObject attachFxObjectTo;
        public string boneName = "root";
        public bool onlyIfInsideCamera;

        /// <summary>
        /// Reads the FsmEnum as a SpawnType; any value other than OnTarget goes down the bone path.
        /// </summary>
        public SpawnType type => (SpawnType)this.spawnType.Value;

        public override void OnEnter()
        {
            MagicDebug.DebugLog("Enter spawn fx " + base.Owner.gameObject.name, base.Owner.gameObject);

            if (this.type == SpawnType.OnTarget)
            {
                this.SpawnAtPosition();
            }
            else
            {
                this.SpawnOnBone();
            }

            this.Finish();
        }

        void SpawnAtPosition()
        {
            GameObject owner = base.Fsm.GetOwnerDefaultTarget(this.target);
            if (owner == null)
            {
                return;
            }

            // The camera check uses the target's own position, before any FX is spawned.
            if (this.onlyIfInsideCamera && !global::SingletonNoEdit<global::PlayerCamera>.singleton.IsInCamera(owner.transform.position))
            {
                return;
            }

            global::CustomBehavior naiaBehavior = owner.GetComponent<global::CustomBehavior>();

            GameObject spawnedFX = null;

            // Targets with a CustomBehavior use the FxSpawner overload that takes that behaviour.
            // Other targets spawn at the transform position, with the target's rotation only when
            // followRotation is set.
            if (naiaBehavior)
            {
                spawnedFX = FxSpawner.SpawnFx(this.fxName, naiaBehavior);
            }
            else
            {
                global::UnityEngine.Transform ownerTransform = owner.transform;
                spawnedFX = FxSpawner.SpawnFx(this.fxName, ownerTransform.position, this.followRotation ? ownerTransform.rotation : Quaternion.identity);
            }

            if (this.storeFX != null && !this.storeFX.IsNone)
            {
                this.storeFX.Value = spawnedFX;
            }

            // Attaching adds a FollowPosition that moves the FX with the given object and is set
            // to destroy itself on disable.
            if (this.attachFxObjectTo != null && this.attachFxObjectTo.Value != null && spawnedFX != null)
            {
                FollowPosition followPos = spawnedFX.AddComponent<FollowPosition>();
                followPos.destroyOnDisable = true;
                followPos.followThis = this.attachFxObjectTo.Value.transform;
                followPos.moveThis = spawnedFX.transform;
            }
        }

        void SpawnOnBone()
        {
            GameObject toSpawnOn = base.Fsm.GetOwnerDefaultTarget(this.target);
            if (toSpawnOn == null)
            {
                return;
            }

            TrySpawningOnBone(toSpawnOn);
        }

        private void TrySpawningOnBone(GameObject toSpawnOn)
        {
            // A target without CustomBehavior spawns nothing on this path, because the bone is
            // looked up through it.
            CustomBehavior naiaBehavior = toSpawnOn.GetComponent<CustomBehavior>();
            if (naiaBehavior == null)
            {
                return;
            }

            CustomAnimator.CustomBoneFloat bone = naiaBehavior.GetBone(this.boneName);
            Vector3 bonePosition = naiaBehavior.GetBonePosition(bone);

            if (this.onlyIfInsideCamera && !global::SingletonNoEdit<global::PlayerCamera>.singleton.IsInCamera(bonePosition))
            {
                return;
            }

            // With followBoneRotation, the FX takes the bone's rotation as a z-axis angle in
            // degrees; otherwise it has no rotation.
            GameObject spawnedFX = FxSpawner.SpawnFx(this.fxName, bonePosition, followBoneRotation ? Quaternion.Euler(0, 0, bone.rotation): Quaternion.identity);
            this.storeFX.Value = spawnedFX;

            if (followBonePosition && spawnedFX != null)
            {
                // Reuses a BoneFollower already on the FX if it has one. All fields are set before
                // Initialize runs.
                BoneFollower follower = spawnedFX.GetOrAddComponent<BoneFollower>();
                follower.CustomAnimator = naiaBehavior.customAnimator;
                follower.followBoneRotation = followBoneRotation;
                follower.boneName = boneName;
                follower.Initialize();
            }
        }
    }
}
