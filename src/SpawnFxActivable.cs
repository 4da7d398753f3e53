using Magic.Helpers;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[AddComponentMenu("Activable/SpawnFxActivable")]
/// <summary>
/// Spawn a fx from fxSpawner on activation
/// </summary>
public class SpawnFxActivable : Activable, IFxReferences
{
	/// <summary>
	/// <see cref="SpawnFxActivable"/>
	/// </summary>
	public enum SpawnFxType
	{
		atPosition,
		toBone
	}

	/// <summary>
	/// name of the fx, will be spawned at fxSpawner.fxContainer
	/// </summary>
	[FxName]
	public string toSpawn;


	/// <summary>
	/// Where should it spawn, and how<para/>
	/// atPosition : spawn the gameObject at a specific position in the world<para/>
	///	tobone : Spawn the gameObject at a specific spine bone on a specific character
	/// </summary>
	public SpawnFxType spawnType;


	/// <summary>
	/// the position at which the fx will be spawned
	/// </summary>
	[Space]
	[FormerlySerializedAs("toFollow")]
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.atPosition)]
	public Transform positionToSpawn;

	/// <summary>
	/// that object will be parented to that object
	/// </summary>
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.atPosition)]
	public Transform attachFxObjectTo;

	/// <summary>
	/// fx will follow initial rotation if true
	/// will have only the worldRotation
	/// </summary>
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.atPosition)]
	public bool followRotation;


	/// <summary>
	/// name of the reference that contain the spine object
	/// </summary>
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.toBone)]
	public Reference targetReference;

	/// <summary>
	/// name of the bone on which to spawn the gameObject
	/// </summary>
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.toBone)]
	public string boneName = "root";

	/// <summary>
	/// fx will follow bone Position if true
	/// </summary>
	[ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.toBone)]
	public bool followBonePosition;
	/// <summary>
	/// fx will follow bone rotation if true
	/// </summary>
	[ShowOnCondition("ShouldShowFollowBoneRotation", false)]
	public bool followBoneRotation;

    /// <summary>
    /// if the reference will containt multiple object, fx will only be applied on the first one
    /// <para/>
    /// to avoid spawning fx on object that are not instanciated at runtime<para/>
    /// example : x should appear only when y explode, however, x is on the map but is intended to
    /// only become visible when y is hit, hence there is a spawn activable, if y is still alive,
    /// there is no need to spawn a fx's on x, as it is also on the map but not visible,
    /// only when y explode (canceling the follow all) that we want an fx on y and when y explode, we also want a fx on x
    /// <para/>
    /// <para/>
    /// currently, reference will only contain enemyBehavior of type <see cref="LavaMonsterBehavior"/>. 
    /// Meaning the fx will not be spawn when the lavaMonster will become visible and not otherWise..
    /// only really useful with <see cref="SpawnLavaMonsterOnTargetActivable"/>
    /// </summary>
	[Tooltip("If set to true,spawn fx only on first object in reference, instead of on all reference")]
    [ShowOnCondition("spawnType", typeof(SpawnFxType), SpawnFxType.toBone)]
    public bool onlyOnFirstRef = true;

    #region general
    /// <summary>
    /// Should it be pooled ?
    /// </summary>
    [Header("General")]
	public bool pooling = true;
	#endregion


	public List<string> FxReferences
	{
		get
		{
			return new List<string> { toSpawn };
		}
		set
		{
			//Nothing
		}
	}


	public override void Activate()
	{
		switch (spawnType)
		{
			case SpawnFxType.atPosition:
				SpawnAtPosition();
				break;
			case SpawnFxType.toBone:
				SpawnOnBone();
				break;
			default:
				break;
		}
	}

	private void SpawnAtPosition()
	{
		var go = FxSpawner.SpawnFx(toSpawn,
			positionToSpawn ? positionToSpawn.position : transform.position,
			followRotation ? (positionToSpawn ? positionToSpawn.rotation : transform.rotation) : Quaternion.identity,
			pooling
		);

		if (attachFxObjectTo != null)
		{
			var follow = go.AddComponent<FollowPosition>();
			follow.followThis = attachFxObjectTo;
			follow.moveThis = go.transform;
		}
	}

	private void SpawnOnBone()
	{
        if (onlyOnFirstRef) {
            var toSpawnOn = targetReference.References.Where(reference => reference != null).FirstOrDefault();
            TrySpawningOnBone(toSpawnOn);
        }
        else {
            var toSpawnOn = targetReference.References.Where(reference => reference != null);
            foreach (var target in toSpawnOn) {
                TrySpawningOnBone(target);
            }
        }
	}

    private void TrySpawningOnBone(Object toSpawnOn) {
        if (toSpawnOn is GameObject) {
            var go = (GameObject)toSpawnOn;
            var control2D = go.GetComponent<Custom2DController>();
            if (control2D && control2D.Skeleton) {
                var skeleton = control2D.Skeleton;
                var bone = skeleton.skeleton.FindBone(boneName);
                if (bone != null) {
                    // correct the position
                    var pos = control2D.graphics.transform.TransformPoint(bone.WorldX, bone.WorldY, 0);

                    var attachedGo = FxSpawner.SpawnFx(toSpawn,
                        pos,
                        followBoneRotation ? Quaternion.Euler(0, 0, bone.Rotation) : Quaternion.identity,
                        pooling
                    );
                    if (followBonePosition) {
                        var follow = attachedGo.AddComponent<BoneFollower>();
                        follow.CustomAnimator = control2D.customAnimator;
                        follow.followBoneRotation = followBoneRotation;
                        follow.boneName = boneName;
                        follow.Initialize();
                    }
                }
            }
        }
    }
}
