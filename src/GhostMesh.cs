/*
 * Mirrors another object's mesh and material onto this object's MeshFilter and MeshRenderer while
 * visible, copying again only when the source's shared mesh reference changes.
 */
using UnityEngine;
using Magic.Visual;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class GhostMesh : UpdateOnVisible
{
	public MeshFilter meshfilterSource;
	public MeshRenderer meshRenderer;
	private Mesh lastMesh;

	private MeshFilter myMeshFilter;
	private MeshRenderer myMeshRenderer;

	public void Awake()
	{
		myMeshFilter = GetComponent<MeshFilter>();
		myMeshRenderer = GetComponent<MeshRenderer>();

		if (meshfilterSource)
			meshRenderer = meshfilterSource.GetComponent<MeshRenderer>();
	}

	public override void StartVisible()
	{
		UpdateVisible();
	}

	public override void UpdateVisible()
	{
		if (meshfilterSource == null || lastMesh == meshfilterSource.sharedMesh)
			return;

		lastMesh = meshfilterSource.sharedMesh;
		// Reading material rather than sharedMaterial gives the source renderer its own instance,
		// which this renderer then shares.
		myMeshRenderer.sharedMaterial = meshRenderer.material;
		myMeshFilter.sharedMesh = lastMesh;
	}
}
