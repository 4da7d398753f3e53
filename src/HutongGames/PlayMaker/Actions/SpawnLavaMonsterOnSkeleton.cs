/*
 * Runs as a PlayMaker action that spawns copies of a prefab at every transform under the target's
 * SkeletonUtility, except transforms whose names match the exception list. Each copy that has
 * LavaMonsterBehavior is made a non-ally that follows its bone instead of a player. Any copy
 * without it is destroyed.
 */
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using Spine.Unity;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Spawning")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SpawnLavaMonsterOnSkeleton : ComponentAction<SkeletonUtility>
    {
        [RequiredField]
        [CheckForComponent(typeof(SkeletonUtility))]
        public FsmOwnerDefault targetObject;
        [RequiredField]
        public FsmGameObject toSpawn;
        /// <summary>
        /// Number of spawns per remaining transform. Zero or less makes the action do nothing.
        /// </summary>
        public int perBoneCount = 0;
        public string[] exeptions = new string[] { "SkeletonUtility-Root"};

        public override void OnEnter()
        {
            this.SpawnAndSetTarget();
            base.Finish();
        }

        public void SpawnAndSetTarget()
        {
            GameObject go = base.Fsm.GetOwnerDefaultTarget(this.targetObject);
            GameObject toSpawn = this.toSpawn.Value;

            // UpdateCache fails when the target has no SkeletonUtility, so the action ends without
            // spawning.
            if (!base.UpdateCache(go) || toSpawn == null || perBoneCount <= 0)
            {
                return;
            }

            var skeleton = go.GetComponentInChildren<SkeletonUtility>();
            if(skeleton == null)
            {
                return;
            }

            // GetComponentsInChildren also returns the SkeletonUtility object's own transform,
            // along with every transform below it.
            var bones = skeleton.gameObject.GetComponentsInChildren<Transform>();
            bones = bones.Where(trans => !Magic.Helpers.MagicLinq.ContainsCustom(this.exeptions, trans.name)).ToArray();

            foreach (var bone in bones)
            {
                // For example, 5 transforms left after filtering with perBoneCount 2 gives 10
                // spawn calls.
                for (int i = 0; i < perBoneCount; i++)
                {
                    GameObject spawned = EnemiesManager.SpawnEnemy(toSpawn, bone.position, 0f, null, true, null, null, false);
                    LavaMonsterBehavior lavaMonster = spawned.GetComponent<LavaMonsterBehavior>();
                    if (lavaMonster)
                    {
                        lavaMonster.SetPlayerAlly(false);
                        lavaMonster.targetPlayer = false;
                        // Each lava monster targets the transform it spawned on, and targetPlayer
                        // is turned off.
                        lavaMonster.target = bone;
                    }
                    else
                    {
                        spawned.Destroy();
                    }
                }
            }
        }
    }
}
