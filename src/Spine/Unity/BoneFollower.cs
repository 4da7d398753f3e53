/*
 * Keeps this GameObject's transform on a named bone of a skeleton, once per frame in LateUpdate,
 * or in FixedUpdate when inFixedUpdate is set. GlobalGameParam.singleton.newAnimSystem picks the
 * source. The legacy path reads a Spine Bone from the SkeletonRenderer's skeleton. The other path
 * asks CustomAnimator.TryGetBoneData for the bone's data. Initialize sets valid and
 * skeletonTransform, and both follow methods call it and skip the frame while valid is false. A
 * direct child of the skeleton gets local values; any other object gets world values through
 * TransformPoint, optionally eased, and can shift a grounded controller by its vertical change.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Spine.Unity
{
	/// <summary>Sets a GameObject's transform to match a bone on a Spine skeleton.</summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Spine/BoneFollower")]
	public class BoneFollower : MonoBehaviour
	{
		public CustomAnimator customAnimator;
		
		/// <summary>
		/// The setter calls Initialize, so valid and skeletonTransform match the new animator at
		/// once.
		/// </summary>
		public CustomAnimator CustomAnimator 
		{ 
			get { return customAnimator; }
			set {
				customAnimator = value;
				Initialize();
			}
		}
		
		#region Inspector
		public string boneName;
		public bool followZPosition = true;
		public bool followBoneRotation = true;
		public bool inFixedUpdate = false;
		public bool useRecalibrationWhenGroundedController = false;
		public Custom2DController recalibrationWhenGroundedController;
		
		public Vector3 offset;
		public float rotOffset = 0;
		public bool offsetDependOnFlip = false;
		
		/// <summary>
		/// Follows the skeleton's flip state by controlling this Transform's local scale.
		/// </summary>		
		[Tooltip("Follows the skeleton's flip state by controlling this Transform's local scale.")]
		public bool followSkeletonFlip;

		public bool followBoneScaleXY = true;
		public bool followBonePosition = true;
		/// <summary>
		/// With -1 the object snaps to the bone; any other value eases by Vector3.Lerp with t =
		/// deltaTime * followSpeed, clamped to 1. For example, 10 at a deltaTime of 0.02 covers 20%
		/// of the remaining distance each step.
		/// </summary>
		public float followSpeed = -1;

		[FormerlySerializedAs("resetOnAwake")]
		public bool initializeOnAwake = true;

		#endregion

		/// <summary>
		/// Set by Initialize: true exactly when CustomAnimator is non-null.
		/// </summary>
		[NonSerialized]
		public bool valid;
		[NonSerialized]
		public Bone bone;

		private Transform skeletonTransform;

		/// <summary>
		/// Finds an animator under the root when none is assigned; the property setter then runs
		/// Initialize. Union drops duplicates, so the bone name enters bonesToSave once.
		/// </summary>
		public void OnValidate()
		{
			if(CustomAnimator == null)
				CustomAnimator = customAnimator = transform.root.GetComponentInChildren<CustomAnimator>();
			
			if(CustomAnimator != null 
			   && boneName != string.Empty 
			   && !Magic.Helpers.MagicLinq.ContainsCustom(CustomAnimator.bonesToSave, boneName))
			{
				CustomAnimator.bonesToSave = CustomAnimator.bonesToSave.Union(new[]{boneName}).ToArray();
			}
		}
		
		/// <summary>
		/// Used only by the new-system path: while this collider exists and is disabled, following
		/// pauses.
		/// </summary>
		private Collider2D colliderToCheck;
		
		public void Awake()
		{
			if (initializeOnAwake) Initialize();
			var fc = GetComponent<FightCollider>();

			if (fc != null)
			{
				colliderToCheck = fc.GetComponent<Collider2D>();
			}
		}

		/// <summary>
		/// Clearing bone makes the legacy path look the bone up again on its next call.
		/// </summary>
		public void Initialize()
		{
			bone = null;
			valid = CustomAnimator != null;

			if(!valid)
				return;

			if(CustomAnimator == null)
				CustomAnimator = transform.root.GetComponentInChildren<CustomAnimator>();

			skeletonTransform = CustomAnimator.transform;
		}

		/// <summary>
		/// Only one of FixedUpdate and LateUpdate acts, chosen by inFixedUpdate; in FixedUpdate,
		/// Time.deltaTime gives the fixed step, so easing still scales correctly.
		/// </summary>
		public void FixedUpdate()
		{
			if(!inFixedUpdate)
				return;
			
			if(GlobalGameParam.singleton.newAnimSystem)
				FollowBoneBehaviorNewAnimSystem();
			else FollowBoneBehavior();
		}
		
		public void LateUpdate()
		{
			if(inFixedUpdate)
				return;
			
			if(GlobalGameParam.singleton.newAnimSystem)
				FollowBoneBehaviorNewAnimSystem();
			else FollowBoneBehavior();
		}

		private void FollowBoneBehavior()
		{
			if (!valid)
			{
				Initialize();
				return;
			}
			
			if (skeletonTransform == null) {
				return;
			}

			if (bone == null)
			{
				if (string.IsNullOrEmpty(boneName))
					return;

				// The result is cached in bone; while the name is not found, bone stays null and
				// the warning repeats every frame.
				bone = skeletonTransform.GetComponent<SkeletonRenderer>().Skeleton.FindBone(boneName);
				if (bone == null)
				{
					Magic.Helpers.MagicDebug.DebugLogWarning($"Bone not found: {boneName}", this);
					return;
				}
			}

			if (transform.parent == skeletonTransform)
			{
				// Recommended setup: Use local transform properties if Spine GameObject is the immediate parent

				if (followBonePosition) transform.localPosition = new Vector3(bone.worldX, bone.worldY, followZPosition ? 0f : transform.localPosition.z) + offset;
				// The rotation is replaced outright, so any rotation set elsewhere on this child
				// is overwritten.
				if (followBoneRotation) transform.localRotation = Quaternion.Euler(0, 0, bone.WorldRotationX);
			} else
			{
				{
					var finalPos = skeletonTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0)) + offset;
					if(!followZPosition)
						finalPos.z = transform.position.z;
					
					var diffY = 0f;
					
					if (followBonePosition)
					{
						if(followSpeed != -1)
						{
							var finalPosLocal = Vector3.Lerp(transform.position, finalPos, Time.deltaTime * followSpeed);
							
							// diffY holds this frame's vertical move of this object and stays 0
							// when position is not followed.
							diffY = finalPosLocal.y - transform.position.y;
                            transform.position = finalPosLocal;
						}
						else 
						{
							diffY = finalPos.y - transform.position.y;
							transform.position = finalPos;
						};
					}

					// Moves the controller by the opposite of that change: if the bone lifted this
					// object 0.3 units, the controller moves down 0.3.
					if (recalibrationWhenGroundedController != null 
					    && recalibrationWhenGroundedController.IsGrounded 
					    && useRecalibrationWhenGroundedController)
					    recalibrationWhenGroundedController.transform.Translate(0, -diffY, 0);
					
					if(followBoneRotation)
					{
						Vector3 euler = skeletonTransform.rotation.eulerAngles;
						// The skeleton's own z rotation is added, because bone rotation is
						// relative to the skeleton.
						transform.rotation = Quaternion.Euler(euler.x, euler.y, skeletonTransform.rotation.eulerAngles.z + bone.WorldRotationX);
					}
				}
			}
			
			if (followSkeletonFlip)
			{
				// The x scale turns negative when exactly one of flipX and flipY is set, because
				// of the XOR.
				transform.localScale = new Vector3(Magic.Helpers.MagicMath.SetSign(transform.localScale.x,
				                                   bone.skeleton.flipX ^ bone.skeleton.flipY ? -1 : 1)
				                                   , transform.localScale.y, transform.localScale.z);
			}

			if (followBoneScaleXY)
			{
				// This keeps the signs set just above, so the flip step must come first: an x
				// scale of -1 and a WorldScaleX of 2 give -2.
				transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * bone.WorldScaleX, 
					Mathf.Sign(transform.localScale.y) * bone.WorldScaleY, 
					transform.localScale.z);
			}
		}
		
		private void FollowBoneBehaviorNewAnimSystem()
		{
			if (!valid)
			{
				Initialize();
				return;
			}	
			// Unity's bool conversion treats destroyed objects as missing, so a destroyed animator
			// or skeleton stops the follow too.
			if (!skeletonTransform || !customAnimator || !customAnimator.initDone || (colliderToCheck && !(colliderToCheck.enabled)))
				return;
			
			if (!customAnimator.TryGetBoneData(boneName, out var data))
				return;

			var transform = this.transform;
			var finalOffset = this.offset;
			// The x offset mirrors with the root's facing: an offset x of 0.5 with a root scale x
			// of -3 becomes -0.5.
			if (offsetDependOnFlip)
				finalOffset.x *= Mathf.Sign(CustomAnimator.transform.root.localScale.x);

			if (transform.parent == skeletonTransform)
			{
				// Recommended setup: Use local transform properties if Spine GameObject is the immediate parent

				if (followBonePosition)
					transform.localPosition = new Vector3(data.x, data.y, followZPosition ? 0f : transform.localPosition.z) + finalOffset;
				// When bone rotation is off, only rotOffset is applied, mirrored by this object's
				// own x-scale sign if offsetDependOnFlip is set.
				if (followBoneRotation)
					transform.localRotation = Quaternion.Euler(0, 0, data.rotation + rotOffset);
				else
				{
					Vector3 euler = skeletonTransform.rotation.eulerAngles;
					transform.rotation = Quaternion.Euler(
						0, 0,
						(offsetDependOnFlip ? Mathf.Sign(transform.localScale.x) * rotOffset : rotOffset));
				}
			} else
			{
				var finalPos = skeletonTransform.TransformPoint(new Vector3(data.x, data.y, 0))
					+ finalOffset;
				
				if(!followZPosition)
					finalPos.z = transform.position.z;
				
				var diffY = 0f;
				
				if (followBonePosition)
				{
					if(followSpeed != -1)
					{
						var finalPosLocal = Vector3.Lerp(transform.position, finalPos, Time.deltaTime * followSpeed);

						diffY = finalPosLocal.y - transform.position.y;
						transform.position = finalPosLocal;
					}
					else
					{
						// diffY is only read for the controller, so it is computed only when one
						// is assigned.
						if (recalibrationWhenGroundedController != null)
							diffY = finalPos.y - transform.position.y;
						
						transform.position = finalPos;
					};
				}

				// Unlike the legacy path, the counter-translation is also skipped while the
				// controller slides.
				if (recalibrationWhenGroundedController != null 
				    && recalibrationWhenGroundedController.IsGrounded 
				    && !recalibrationWhenGroundedController.Slide
				    && useRecalibrationWhenGroundedController)
					recalibrationWhenGroundedController.transform.Translate(0, -diffY, 0);
				
				if (followBoneRotation)
				{
					Vector3 euler = skeletonTransform.rotation.eulerAngles;
					transform.rotation = Quaternion.Euler(euler.x, euler.y,
						skeletonTransform.rotation.eulerAngles.z + data.rotation + rotOffset);
				}
				else
				{
					Vector3 euler = skeletonTransform.rotation.eulerAngles;
					transform.rotation = Quaternion.Euler(euler.x, euler.y,
						skeletonTransform.rotation.eulerAngles.z + (offsetDependOnFlip ? Mathf.Sign(transform.localScale.x) * rotOffset : rotOffset));
				}
			}

			if (followSkeletonFlip)
			{
				// Here flip comes from the sign of the root's x scale, not from skeleton flip
				// flags.
				transform.localScale = new Vector3(Magic.Helpers.MagicMath.SetSign(transform.localScale.x,
				                                   (int)Mathf.Sign(CustomAnimator.transform.root.localScale.x))
				                                   , transform.localScale.y, transform.localScale.z);
			}

			if (followBoneScaleXY)
			{
				transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * data.scaleX, 
					Mathf.Sign(transform.localScale.y) * data.scaleY, 
					transform.localScale.z);
			}
		}

		/// <summary>
		/// Only the name changes; the legacy path keeps its cached bone until Initialize clears it.
		/// Returns true in every case.
		/// </summary>
		public bool SetBone(string name)
		{
			boneName = name;
			return true;
		}
	}
}
