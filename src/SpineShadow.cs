/*
 * Draws a ghost copy of a Spine skeleton's mesh on a child object carrying a SpineShadowRenderer.
 * While shadowing is enabled, Update creates that child and initializes it once with the
 * skeleton's mesh, materials, tint, sorting and offsets. Ghosting is switched through
 * EnableSpineShadow and DisableSpineShadow, or by a Spine "Ghosting" event carrying an on/off
 * integer and an optional hex colour. Stopping destroys the shadow object and the cached ghost
 * materials.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Spine.Unity.SkeletonRenderer))]
public class SpineShadow : MonoBehaviour
{

	public Shader shader;
	public Material newMat;
	public bool sortWithDistanceOnly;

	[Header("General")]
	[Magic.Helpers.CustomToolTip("Use EnableSpineShadow and DisableSpineShadow event in animator to start/stop", 15)]
	public bool SpineShadowEnabled = true;
	[ColorUsage(true, true, -1, 5, -1, 5)]
	public Color color = new Color(255, 255, 255, 0);


	[Header("FadeOut")]
	[Tooltip("0 is Color and Alpha, 1 is Alpha only.")]
	[Range(0, 1)]
	public float textureFade = 1;
	[Tooltip("Remember to set color alpha to 0 if Additive is true")]
	public bool additive = true;

	[Header("Positioning")]
	public Vector3 scaleRatio = Vector3.one;
	public Vector3 positionOffset = Vector3.zero;
	public Quaternion rotationOffset = Quaternion.identity;

	/// <summary>
	/// Maps each source material to its ghost copy so only one copy is made per material. The
	/// copies are destroyed and the table cleared when shadowing stops.
	/// </summary>
	Dictionary<Material, Material> materialTable = new Dictionary<Material, Material>();

	SpineShadowRenderer shadowRenderer;

	Spine.Unity.SkeletonRenderer skeletonRenderer;

	MeshRenderer meshRenderer;
	MeshFilter meshFilter;

	void Start()
	{
		if (shader == null)
		{
			shader = Shader.Find("Spine/Special/SkeletonGhost");
		}

		skeletonRenderer = gameObject.GetComponent<Spine.Unity.SkeletonRenderer>();
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
	}



	void OnEvent(Spine.TrackEntry trackEntry, Spine.Event e)
	{
		if (e.Data.Name == "Ghosting")
		{
			// A positive Int turns ghosting on. An off value or a colour string first tears down
			// the current shadow, so the next Update rebuilds it with the new state and colour.
			bool enable = e.Int > 0;
			if (!enable || e.String != null)
			{
				StopRenderingShadow();
			}
			SpineShadowEnabled = enable;
			if (e.String != null)
			{
				color = HexToColor(e.String);
			}
		}
	}


	public void EnableSpineShadow()
	{
		EnableRenderingShadow();
	}

	public void DisableSpineShadow()
	{
		StopRenderingShadow();
	}

	void Update()
	{
		if (!SpineShadowEnabled)
			return;

		// Unity reports a destroyed component as null, so after StopRenderingShadow a fresh shadow
		// object is created here.
		if (shadowRenderer == null)
		{
			GameObject shadowObject = new GameObject(gameObject.name + " Shadow", new System.Type[] { typeof(SpineShadowRenderer) });
			shadowRenderer = shadowObject.GetComponent<SpineShadowRenderer>();
			// Stays inactive until Initialize activates it.
			shadowObject.SetActive(false);

			if (skeletonRenderer is Spine.Unity.SkeletonAnimation)
			{
				((Spine.Unity.SkeletonAnimation)skeletonRenderer).state.Event += OnEvent;
			}
		}

		// Initialize sets initDone, so this block runs once per shadow object.
		if (shadowRenderer && !shadowRenderer.initDone)
		{
			var obj = shadowRenderer.gameObject;
			var newMats = new Material[] { newMat };
			if (newMat == null)
			{
				// With no supplied material, each of the skeleton's materials is replaced by a
				// copy using the ghost shader. The copy is coloured white and given textureFade
				// when the shader has that property.
				newMats = meshRenderer.sharedMaterials;
				for (int i = 0; i < newMats.Length; i++)
				{
					var mat = newMats[i];
					Material ghostMat;
					if (!materialTable.ContainsKey(mat))
					{


						ghostMat = new Material(mat);
						ghostMat.shader = shader;
						ghostMat.color = Color.white;
						if (ghostMat.HasProperty("_TextureFade")) { ghostMat.SetFloat("_TextureFade", textureFade); }
						materialTable.Add(mat, ghostMat);
					}
					else
						ghostMat = materialTable[mat];

					newMats[i] = ghostMat;

				}
			}

			var t = obj.transform;
			t.parent = transform;

			// Passes the source mesh filter so the shadow can follow its mesh every frame. It also
			// passes the skeleton's sorting layer and order.
			shadowRenderer.Initialize(meshFilter, meshFilter.sharedMesh, newMats, color, additive, 0f, meshRenderer.sortingLayerID, sortWithDistanceOnly ? meshRenderer.sortingOrder : meshRenderer.sortingOrder);

			// The offsets are set after parenting, so they are relative to the skeleton object.
			t.localPosition = positionOffset;
			t.localRotation = rotationOffset;
			t.localScale = scaleRatio;
		}



	}

	void OnDestroy()
	{
		StopRenderingShadow();
	}


	public void EnableRenderingShadow()
	{

		SpineShadowEnabled = true;

	}

	/// <summary>
	/// Also turns shadowing off, so Update builds nothing until EnableRenderingShadow or a Ghosting
	/// event turns it back on.
	/// </summary>
	void StopRenderingShadow()
	{
		if (shadowRenderer)
		{
			shadowRenderer.Cleanup();
		}

		if (materialTable != null)
		{
			foreach (var mat in materialTable.Values)
			{
				Destroy(mat);
			}
			materialTable.Clear();
		}

		SpineShadowEnabled = false;
	}


	/// <summary>
	/// Example: "FF8000" gives r 255, g 128, b 0 with full alpha. An eighth and ninth digit set
	/// alpha, and a string shorter than six characters gives magenta.
	/// </summary>
	static Color32 HexToColor(string hex)
	{
		if (hex.Length < 6)
			return Color.magenta;
		hex = hex.Replace("#", string.Empty);
		byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		byte a = 255;//a (optional parameter)
		if (hex.Length == 8)
		{
			a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
		}
		return new Color32(r, g, b, a);
	}
}
