/*
 * Draws a velocity-trail strip around chosen pairs of Spine bones. Each fixed step,
 * UpdateBonesPositionsAtCurrentFrameExtrapolate saves each bone's previous centre and computes
 * four world-space vertices around the first two bones. CreateMeshes then lazily builds one
 * MeshRenderer object per chain under the parent, and BuildChainMesh rewrites that mesh's
 * vertices, triangles and colours. Vertex colours carry each centre vertex's movement since the
 * last step, offset by 0.5 so that zero motion is stored as 0.5 in red and green. Start must run
 * first to resolve the bones from the SkeletonAnimator.
 */
using VelveTec;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BoneChain
{
	public string ChainName;
	[Header(" --- The bones : ---")]
	public string[] boneNames = new string[2];

	[HideInInspector]
	public Spine.Bone[] spineBone;
	[HideInInspector]
	public Vector2[] lastSpineBonePos;
	[HideInInspector]
	public Vector2[,] bonePositions;

	[HideInInspector]
	public GameObject meshGO;
	[HideInInspector]
	public Mesh mesh;
	[HideInInspector]
	public MeshFilter meshFilter;
	[HideInInspector]
	public MeshRenderer meshRenderer;

	public float witdh = 1;
	public float blendOffset = 1;
}

public class MotionBlur : MonoBehaviour
{
	public BoneChain[] boneChainsToBlur;

    public int meshLayer;

	public Custom2DController controller;

	public SkeletonAnimator skeleton;
	public Animator animator;

	public float velocityMultiplier = 1;
	private const int VERXTEX_PER_BONE = 4;

	void Start()
	{
		foreach (BoneChain chain in boneChainsToBlur)
		{
			chain.bonePositions = new Vector2[chain.boneNames.Length, VERXTEX_PER_BONE];
			chain.spineBone = new Spine.Bone[chain.boneNames.Length];
			chain.lastSpineBonePos = new Vector2[chain.boneNames.Length];

			for (int i = 0; i < chain.boneNames.Length; i++)
			{
				chain.spineBone[i] = skeleton.skeleton.FindBone(chain.boneNames[i]);
				// Seeds the previous positions so the first velocity has a reference.
				chain.lastSpineBonePos[i] = new Vector2(chain.spineBone[i].WorldX * transform.localScale.x, chain.spineBone[i].WorldY * transform.localScale.y);
			}
		}
	}

	void FixedUpdate()
	{
		// Positions must update before the mesh build so the saved previous centres differ from
		// the new ones.
		UpdateBonesPositionsAtCurrentFrameExtrapolate();
		CreateMeshes();
	}

	private void CreateMeshes()
	{
		foreach (BoneChain chain in boneChainsToBlur)
		{
			if (chain.meshGO == null)
			{
				chain.meshGO = new GameObject();
				chain.meshGO.name = "MotionBlur Mesh_" + controller.gameObject.name +"_" +chain.ChainName;
				chain.meshGO.layer = this.meshLayer ;
                chain.meshGO.transform.position = transform.parent.position;
				chain.meshGO.transform.parent = transform.parent;
				chain.meshRenderer = chain.meshGO.AddComponent<MeshRenderer>();
				chain.meshRenderer.material = GlobalEditorParam.instance.velocityMaterial;
				chain.meshFilter = chain.meshGO.AddComponent<MeshFilter>();
				chain.mesh = new Mesh();
				chain.meshFilter.mesh = chain.mesh;
			}

			if (chain.boneNames.Length >= 2)
			{
				BuildChainMesh(chain);
			}
		}
	}

	public void BuildChainMesh(BoneChain chain)
	{
		int nbVerticesInChain = chain.bonePositions.Length;

		List<Vector2> points = new List<Vector2>();
		List<Vector3> verticesValues = new List<Vector3>();
		List<Color> customValues = new List<Color>();
		List<int> assignation = new List<int>();

		for (int i = 0; i < chain.boneNames.Length; i++)
		{
			for (int ii = 0; ii < VERXTEX_PER_BONE; ii++)
			{
				points.Add(chain.bonePositions[i, ii]);
			}
		}

		// With two bones there are 8 vertices and last is 2, giving side triangles
		// (0,4,1),(1,4,5),(1,5,2),(2,5,6) that join matching corners of the two bones.
		for (int i = 0, last = nbVerticesInChain - VERXTEX_PER_BONE - 2; i < last; i++)
		{
			assignation.Add(i);
			assignation.Add(i + VERXTEX_PER_BONE);
			assignation.Add(i + 1);

			assignation.Add(i + 1);
			assignation.Add(i + VERXTEX_PER_BONE);
			assignation.Add(i + VERXTEX_PER_BONE + 1);
		}

		// Caps each bone end: for bone 0, triangles (0,1,3) and (1,3,2) fan toward the blendOffset
		// vertex; bone 1 uses vertices 4 to 7.
		for (int i = 0; i < VERXTEX_PER_BONE / 2; i++)
		{
			int currentbone1st = i * VERXTEX_PER_BONE;
			assignation.Add(currentbone1st);
			assignation.Add(1 + currentbone1st);
			assignation.Add(3 + currentbone1st);
			assignation.Add(1 + currentbone1st);
			assignation.Add(3 + currentbone1st);
			assignation.Add(2 + currentbone1st);
		}

		for (int i = 0; i < nbVerticesInChain; i++)
		{
			// Only centre vertices (indices 1, 5, …) get a velocity; every other vertex stores
			// zero motion as 0.5.
			if (i == 0 || i % VERXTEX_PER_BONE != 1)
			{
				customValues.Add(new Color(0.5f, 0.5f, 0, 0));
			}
			else
			{
				// Centre vertex 5 gives ceil(1.25) − 1 = bone 1; vertex 1 gives bone 0.
				int lastBoneID = Mathf.Max(0, (int)Mathf.Ceil(i / (float)VERXTEX_PER_BONE) - 1);
				Vector2 lastSpineBonePos = chain.lastSpineBonePos[lastBoneID];
				Vector2 velocity = (points[i] - lastSpineBonePos) * velocityMultiplier;
				// A velocity of (0.2, −0.7) becomes red 0.7 and green clamped to 0.
				Color col = new Color(Mathf.Clamp(velocity.x + 0.5f, 0, 1), Mathf.Clamp(velocity.y + 0.5f, 0, 1), 0, 0);
				customValues.Add(col);
			}
			// Points are in world space; the mesh stores them relative to this transform.
			verticesValues.Add(transform.InverseTransformPoint(new Vector3(points[i].x, points[i].y, 0f)));
		}

		chain.mesh.Clear();
		chain.mesh.vertices = verticesValues.ToArray();
		chain.mesh.triangles = assignation.ToArray();
		chain.mesh.colors = customValues.ToArray();
	}

	public void UpdateBonesPositionsAtCurrentFrameExtrapolate()
	{

		// Only bones 0 and 1 are filled. The side offset is Cross(forward, d), which is d turned
		// 90° counter-clockwise, so a direction of (1,0) gives an offset of (0,1).
		foreach (BoneChain chain in boneChainsToBlur)
		{
			Vector3 bone1Pos = new Vector3(chain.spineBone[0].WorldX, chain.spineBone[0].WorldY);
			Vector3 bone2Pos = new Vector3(chain.spineBone[1].WorldX, chain.spineBone[1].WorldY);

			// The previous centre is saved before it is overwritten, and it is already in world
			// space from the last step.
			chain.lastSpineBonePos[0] = chain.bonePositions[0, 1];
			chain.bonePositions[0, 0] = bone1Pos - Vector3.Cross(Vector3.forward, (bone2Pos - bone1Pos)).normalized * chain.witdh;
			chain.bonePositions[0, 1] = bone1Pos;
			chain.bonePositions[0, 2] = bone1Pos + Vector3.Cross(Vector3.forward, (bone2Pos - bone1Pos)).normalized * chain.witdh;
			chain.bonePositions[0, 3] = bone1Pos + (bone1Pos - bone2Pos).normalized * chain.blendOffset;

			chain.lastSpineBonePos[1] = chain.bonePositions[1, 1];
			chain.bonePositions[1, 0] = bone2Pos - Vector3.Cross(Vector3.forward, (bone2Pos - bone1Pos)).normalized * chain.witdh;
			chain.bonePositions[1, 1] = bone2Pos;
			chain.bonePositions[1, 2] = bone2Pos + Vector3.Cross(Vector3.forward, (bone2Pos - bone1Pos)).normalized * chain.witdh;
			chain.bonePositions[1, 3] = bone2Pos + (bone2Pos - bone1Pos).normalized * chain.blendOffset;

			// Convert to world space.

			for (int i = 0; i < 2; i++)
			{

				for (int ii = 0; ii < VERXTEX_PER_BONE; ii++)
				{
					// Spine world coordinates are relative to the skeleton, so they are mapped
					// through this transform into world space.
					chain.bonePositions[i, ii] = transform.TransformPoint(chain.bonePositions[i, ii]);
				}
			}
		}
	}

	/// <summary>
	/// Sums the setup-pose X offsets up the parent chain, scaled by localScale.x, with no rotation:
	/// parent X 2, child X 3 and scale 0.5 give 2.5.
	/// </summary>
	public float GetWorldXFromSpine(Spine.BoneData data)
	{
		if (data.Parent != null)
		{
			return this.GetWorldXFromSpine(data.Parent) + data.X * transform.localScale.x;
		}
		return data.X * transform.localScale.x;
	}

	/// <summary>
	/// Same as GetWorldXFromSpine, on Y.
	/// </summary>
	public float GetWorldYFromSpine(Spine.BoneData data)
	{
		if (data.Parent != null)
		{
			return this.GetWorldYFromSpine(data.Parent) + data.Y * transform.localScale.y;
		}
		return data.Y * transform.localScale.y;
	}


	/// <summary>
	/// Editor hook that keeps every chain at two or more bone names and resizes bonePositions to
	/// match.
	/// </summary>
	void OnValidate()
	{
		foreach (BoneChain chain in boneChainsToBlur)
		{
			if (chain.boneNames == null)
			{
				chain.boneNames = new string[2];
			}
			if (chain.boneNames.Length < 2)
			{
				Array.Resize(ref chain.boneNames, 2);
			}
			chain.bonePositions = new Vector2[chain.boneNames.Length, 4];
		}
	}
}
