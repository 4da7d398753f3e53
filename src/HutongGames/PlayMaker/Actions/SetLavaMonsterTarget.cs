/*
 * Retargets the LavaMonsterBehavior found on targetObject or its children, then finishes on the
 * same frame. Bone and Transform need newTarget. Bone searches newTarget's hierarchy for a child
 * named boneName and aims at it, while Transform aims at newTarget itself. FollowPlayers and
 * FollowPlayersAsAlly switch to tracking players, and FollowPlayersAsAlly also marks the monster
 * as a player ally. A missing object, behavior or required target stops the call before anything
 * is changed.
 */
using Magic.Helpers;
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Set the target lava monsters will follow.
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("Set the type and the target lava monsters will follow.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetLavaMonsterTarget : ComponentAction<LavaMonsterBehavior>
    {

        public enum TargetType
        {
            Bone,
            FollowPlayers,
            Transform,
            FollowPlayersAsAlly
        }

        public FsmGameObject targetObject;

        public TargetType targetType;
        public FsmGameObject newTarget;
        public string boneName;


        public override void OnEnter()
        {
			SetNewTarget();

			Finish();
		}

		public void SetNewTarget()
        {
            
			GameObject go = targetObject.Value;
            if (!UpdateCache(go))
            {
                
				return;
            }

			LavaMonsterBehavior behavior = go.GetComponentInChildren<LavaMonsterBehavior>();

            if (behavior==null)
            {
                return;
            }

            // This returns before the switch so the Bone and Transform cases can use
            // newTarget.Value without a null check.
            if (IsTargetNeeded())
            {
                if (newTarget.IsNone || newTarget.Value == null)
                {
                    return;
                }
            }

            switch (targetType)
            {
                case TargetType.Bone:
                    // targetPlayer is cleared before the bone search. If no bone named boneName is
                    // found, player tracking is still turned off, while target and ally state keep
                    // their old values.
                    behavior.targetPlayer = false;
					Transform targetBonetransform = newTarget.Value.transform;
					if (targetBonetransform)
					{
						// FindChildRecursive searches below newTarget's transform for boneName.
						Transform bone = MagicGameObject.FindChildRecursive(targetBonetransform, boneName);
						if (bone)
						{
							behavior.SetPlayerAlly(false);
							behavior.target = bone;
						}
					}

					break;
                case TargetType.FollowPlayers:
                    behavior.SetPlayerAlly(false);
                    behavior.targetPlayer = true;
                    break;
                case TargetType.FollowPlayersAsAlly:
                    behavior.SetPlayerAlly(true);
                    behavior.targetPlayer = true;
                    break;
                case TargetType.Transform:
                    behavior.SetPlayerAlly(false);
                    behavior.targetPlayer = false;
                    behavior.target = newTarget.Value.transform;
                    break;
            }
        }

		/// <summary>
		/// Returns true only for Bone and Transform, the two types that read newTarget.
		/// </summary>
		public bool IsTargetNeeded()
        {
            return targetType == TargetType.Bone || targetType == TargetType.Transform;
        }
    }
}
