/*
 * Replaces the mesh in this object's MeshFilter with a copy whose vertex colors are tinted by
 * colorAdd and colorMul. The copy is regenerated whenever either color changes. Procedural grid
 * and deformer components on the same object are rebuilt before each retint when they are present.
 */
namespace Magic.Visual
{
    using UnityEngine;
    using Magic.Helpers;

    [RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	[ExecuteInEditMode]
	[System.Obsolete("Use VertexColorModifierV2 instead")]
	public class VertexColorModifier : MonoBehaviour
	{
		public Mesh meshOrigin;

		MeshFilter myMeshFilter;
		ProceduralGridMesh myProceduralGridMesh;
		MeshDeformer myMeshDeformer;
		Mesh sourceMesh;
		Mesh tintedMesh;

		[Header("Color")]
		public Color colorAdd = Color.black;
		Color lastColorAdd = Color.black;
		public Color colorMul = Color.white;
		Color lastColorMul = Color.white;

		public void Start ()
		{
			UpdateColor ();
		}

		public void ApplyVertexColorModifier ()
		{
			myMeshFilter = GetComponent<MeshFilter> ();
			myMeshDeformer = GetComponent<MeshDeformer> ();
			myProceduralGridMesh = GetComponent<ProceduralGridMesh> ();

			if (!myMeshFilter) {
				MagicDebug.DebugLogError ("> " + name + " Need mesh in meshFilter Component.");
				return;
			}
			myMeshFilter.mesh = ColorVertex ();
		}

		Mesh ColorVertex ()
		{
			// Without meshOrigin, the filter's current mesh is read, unless it is the copy tinted
			// by the previous apply, in which case that copy's source is read again.
			if (myMeshFilter.sharedMesh != tintedMesh || !sourceMesh)
				sourceMesh = myMeshFilter.sharedMesh;
			Mesh ori = meshOrigin ? meshOrigin : sourceMesh;

			Color[] newCol = new Color[ori.vertices.Length];

			bool haveColors = ori.colors.Length == newCol.Length;

			for (int i = 0; i < newCol.Length; i++)
				newCol [i] = (haveColors ? ori.colors [i] + colorAdd : colorAdd) * colorMul;

			// Only positions, uv and triangles are copied. Bounds and normals are recomputed from
			// them below.
			Mesh newMesh = new Mesh {
				vertices = ori.vertices,
				uv = ori.uv,
				triangles = ori.triangles,
				colors = newCol
			};
			newMesh.RecalculateBounds ();
			newMesh.RecalculateNormals ();

			tintedMesh = newMesh;
			return newMesh;
		}

		void UpdateColor ()
		{
			// These references are filled by ApplyVertexColorModifier, so the rebuilds only run
			// from the second UpdateColor on.
			if (myProceduralGridMesh)
				myProceduralGridMesh.BuildMesh ();
			if (myMeshDeformer)
				myMeshDeformer.ApplyDerfomation ();

			ApplyVertexColorModifier ();
		}

		void Update ()
		{
			// Polls every frame and rebuilds only on a change; the Start call does the first tint.
			if (lastColorAdd != colorAdd || lastColorMul != colorMul) {
				lastColorAdd = colorAdd;
				lastColorMul = colorMul;
				UpdateColor ();
			}
		}
	}
}
