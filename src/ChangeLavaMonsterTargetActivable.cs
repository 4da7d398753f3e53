/*
 * Retargets a LavaMonsterBehavior according to targetType. Bone aims at a named child found under
 * newTarget. FollowPlayers and FollowPlayersAsAlly make the monster target players, with the ally
 * state off or on. Transform aims at newTarget itself. GetTransformFromObjectParameter resolves
 * newTarget from a GameObject, Transform or Reference, and the activated flag is never read.
 */
using Magic.Helpers;
using System;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Activable/ChangeLavaMonsterTargetActivable")]
public class ChangeLavaMonsterTargetActivable : ReferenceActivable
{
	public enum TargetType
	{
		Bone,
		FollowPlayers,
		Transform,
		FollowPlayersAsAlly
	}

	private static readonly Type[] compatibleTypes = new Type[3]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(LavaMonsterBehavior)
	};

	[CustomToolTip("Change Target of LavaMonsterBehavior linked in reference", 20f)]
	public TargetType targetType;

	[ShowOnCondition("hasTarget", false)]
	[Tooltip("Can be a GameObject, Transform or a Reference")]
	public UnityEngine.Object newTarget;

	[ShowOnCondition("targetType", typeof(TargetType), TargetType.Bone, false)]
	public string boneName;

	public override Type[] CompatibleTypes => compatibleTypes;

	/// <summary>
	/// For example, Bone (value 0) and Transform give true and both follow modes give false; the
	/// newTarget field's ShowOnCondition attribute names this property.
	/// </summary>
	public bool hasTarget
	{
		get
		{
			if (targetType != 0)
			{
				return targetType == TargetType.Transform;
			}
			return true;
		}
	}

	public override void OnEnable()
	{
		activationCallbacks[typeof(LavaMonsterBehavior)] = delegate(bool activated, UnityEngine.Object reference)
		{
			SetNewTarget(activated, reference as LavaMonsterBehavior);
		};
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			// The cast uses as, then GetComponent; a GameObject without LavaMonsterBehavior passes
			// null, and SetNewTarget returns early.
			SetNewTarget(activated, (reference as GameObject).GetComponent<LavaMonsterBehavior>());
		};
		base.OnEnable();
	}

	public void SetNewTarget(bool activated, LavaMonsterBehavior reference)
	{
		if (reference == null)
		{
			return;
		}
		switch (targetType)
		{
		case TargetType.Bone:
		{
			// targetPlayer is cleared even when the bone is not found, while the ally state and
			// target change only once the bone is found.
			reference.targetPlayer = false;
			Transform transformFromObjectParameter = GetTransformFromObjectParameter(newTarget);
			if (transformFromObjectParameter)
			{
				Transform bone = MagicGameObject.FindChildRecursive(transformFromObjectParameter, boneName);
				if (bone)
				{
					reference.SetPlayerAlly(false);
					reference.target = bone;
				}
			}
			break;
		}
		case TargetType.FollowPlayers:
			reference.SetPlayerAlly(false);
			reference.targetPlayer = true;
			break;
		case TargetType.FollowPlayersAsAlly:
			reference.SetPlayerAlly(true);
			reference.targetPlayer = true;
			break;
		case TargetType.Transform:
			reference.SetPlayerAlly(false);
			reference.targetPlayer = false;
			// Unlike the Bone case, the target is written even when newTarget resolves to null.
			reference.target = GetTransformFromObjectParameter(newTarget);
			break;
		}
	}

	private Transform GetTransformFromObjectParameter(UnityEngine.Object param)
	{
		if (param is GameObject)
		{
			return (param as GameObject).transform;
		}
		if (param is Transform)
		{
			return param as Transform;
		}
		if (param is Reference)
		{
			// Only the first entry of the Reference is used, and it is cast to GameObject.
			GameObject firstReferenced = (GameObject)(param as Reference).References.First();
			if (firstReferenced)
			{
				return firstReferenced.transform;
			}
		}
		return null;
	}
}
