/*
 * Renders a tinted copy of another mesh filter's mesh on its own object. Awake adds the renderer
 * and filter. Initialize assigns materials, sorting, a mesh copy and the tint, then marks the
 * object ready. After that, Update takes the source mesh each frame and repaints its vertex
 * colours. FadeOut drives the vertex colours toward transparent black, or toward zero RGB in
 * additive mode, then destroys the mesh and hides the object. Cleanup destroys the mesh and the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpineShadowRenderer : MonoBehaviour
{
	public float fadeSpeed = 10;


	bool additive = false;

	Color[] colors;
	Color color;


	MeshFilter meshFilter;
	MeshRenderer meshRenderer;

	MeshFilter modelMeshFilter;

	Color black = new Color(0, 0, 0, 0);

	public bool initDone { get; set; }


	void Awake()
	{
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshFilter = gameObject.AddComponent<MeshFilter>();
	}


	public void Initialize(MeshFilter modelMeshFilter, Mesh mesh, Material[] materials, Color color, bool additive, float speed, int sortingLayerID, int sortingOrder)
	{

		// Cancels any running fade so a reused object starts fully visible.
		StopAllCoroutines();
		gameObject.SetActive(true);

		meshRenderer.sharedMaterials = materials;

		meshRenderer.sortingLayerID = sortingLayerID;
		meshRenderer.sortingOrder = sortingOrder;
		meshFilter.sharedMesh = Instantiate(mesh);
		colors = meshFilter.sharedMesh.colors;

		this.color = color;

		// An all-zero colour keeps the mesh's own vertex colours. Any non-zero channel replaces
		// every vertex colour with the tint.
		if (color.a + color.r + color.g + color.b > 0)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = color;
			}
		}

		meshFilter.sharedMesh.colors = colors;
		fadeSpeed = speed;
		this.additive = additive;
		this.modelMeshFilter = modelMeshFilter;
		initDone = true;
	}


	public void FadeOut()
	{
		if (additive)
			StartCoroutine(FadeAdditive());
		else
			StartCoroutine(Fade());
	}

	IEnumerator Fade()
	{
		// Capped at 500 frames, and ends early once every vertex alpha has reached 0. Each frame
		// moves colours a fraction deltaTime × fadeSpeed of the way to black.
		for (int loop = 0; loop < 500; loop++)
		{
			bool breakout = true;
			for (int i = 0; i < colors.Length; i++)
			{
				var color = (Color32)colors[i];
				if (color.a > 0)
				{
					breakout = false;
				}
				colors[i] = Color32.Lerp(color, black, Time.deltaTime * fadeSpeed);
			}
			meshFilter.sharedMesh.colors = colors;
			if (breakout)
			{
				break;
			}
			yield return null;
		}
		Destroy(meshFilter.sharedMesh);
		gameObject.SetActive(false);
	}

	IEnumerator FadeAdditive()
	{
		var c = (Color32)black;
		for (int loop = 0; loop < 500; loop++)
		{
			bool breakout = true;
			for (int i = 0; i < colors.Length; i++)
			{
				var color = (Color32)colors[i];
				// Keeps each vertex's alpha and drives only RGB toward zero. The loop ends once
				// every vertex has zero RGB.
				c.a = color.a;
				if (color.r > 0 || color.g > 0 || color.b > 0)
				{
					breakout = false;
				}
				colors[i] = Color32.Lerp(color, c, Time.deltaTime * fadeSpeed);
			}
			meshFilter.sharedMesh.colors = colors;
			if (breakout)
			{
				break;
			}
			yield return null;
		}
		Destroy(meshFilter.sharedMesh);
		gameObject.SetActive(false);
	}

	public void Cleanup()
	{
		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			Destroy(meshFilter.sharedMesh);
		}
		Destroy(gameObject);
	}

	public void Update()
	{
		if (initDone && modelMeshFilter && meshFilter)
		{
			// Takes the source filter's current mesh each frame so the shadow follows the
			// animation, then repaints the vertex colours under the same rule as Initialize.
			meshFilter.sharedMesh = modelMeshFilter.mesh;


			colors = meshFilter.sharedMesh.colors;

			if (color.a + color.r + color.g + color.b > 0)
			{
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = color;
				}
			}

			meshFilter.sharedMesh.colors = colors;

		}
	}
}
