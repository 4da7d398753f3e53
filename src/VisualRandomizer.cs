/*
 * Randomizes one object's look: whether it shows, its z rotation, its scale, its horizontal flip
 * and which sprite it uses. All values come from a System.Random that the caller can supply
 * through InitRandomizer. The renderer, sprite renderer and mesh builder are looked up on first
 * use, and scale is always taken relative to the scale seen then.
 */
using UnityEngine;
using System;
using Magic.Visual;

[ExecuteInEditMode]
public class VisualRandomizer : MonoBehaviour
{

	public float angleRand;
	public float scaleRand;

	// indiquer la proabilitÃ© qu'un element soit visible
	public float visibilityProbability = 1f;

	public bool isHomothetic = true;
	public bool isFlipX;

	public Sprite[] sprites;

	private System.Random randomizer;

	Renderer myRenderer;
	MeshBuilder meshBuilder;
	SpriteRenderer spriteRenderer;
	Vector3 scaleOrigin;
	Transform myTrans;
	bool isInit;

	void Init ()
	{
		myRenderer = GetComponent<Renderer> ();
		myTrans = GetComponent<Transform> ();
		scaleOrigin = myTrans.localScale;
		meshBuilder = GetComponent<MeshBuilder> ();
		spriteRenderer = GetComponent<SpriteRenderer> ();

		if (randomizer == null)
			randomizer = new System.Random ();

		isInit = true;
	}

	void Randomize ()
	{
		if (!isInit) {
			Init ();
		}

		// NextDouble lies in [0, 1), so a probability of 1 always shows the object and 0 never
		// does.
		bool isVisible = (float)randomizer.NextDouble () < visibilityProbability;

		// An object without a Renderer is deactivated when hidden; one with a Renderer only has
		// the renderer toggled.
		if (!myRenderer) {
			if (!isVisible) {
				gameObject.SetActive (false);
			}
		}
		else {
			myRenderer.enabled = isVisible;
		}
		// Hidden objects draw no further numbers, so how many values a shared generator gives up
		// per object depends on these settings.
		if (!isVisible) {
			return;
		}

		if (angleRand != 0) {
			// Rotate is relative, so repeated calls add up. Each call adds an angle within
			// ±angleRand/2 degrees.
			myTrans.Rotate (0, 0, ((float)randomizer.NextDouble () - 0.5f) * angleRand);
		}

		if (scaleRand != 0) {
			if (isHomothetic) {
				// The factor lies in [1 - scaleRand/2, 1 + scaleRand/2), so 0.4 gives 0.8 to 1.2.
				// It is applied to scaleOrigin, so repeated calls don't compound.
				float scaleValue = ((float)randomizer.NextDouble () - 0.5f) * scaleRand + 1f;
				myTrans.localScale = new Vector3 (scaleOrigin.x * scaleValue, scaleOrigin.y * scaleValue, scaleOrigin.z * scaleValue);
			}
			else {

				myTrans.localScale = new Vector3 (scaleOrigin.x * (((float)randomizer.NextDouble () - 0.5f) * scaleRand + 1f),
					scaleOrigin.y * (((float)randomizer.NextDouble () - 0.5f) * scaleRand + 1f),
					scaleOrigin.z * (((float)randomizer.NextDouble () - 0.5f) * scaleRand + 1f));
			}
		}

		if (isFlipX) {

			// A SpriteRenderer takes priority over a MeshBuilder, both here and for the sprite
			// choice below.
			if (spriteRenderer) {
				spriteRenderer.flipX = randomizer.NextDouble () > 0.5;
			}else if (meshBuilder) {
				if (meshBuilder.MeshBuildType == MeshBuilder_Type.sprite) {
					meshBuilder.spriteParameters.flipX = randomizer.NextDouble () > 0.5;
				}
				else if (meshBuilder.MeshBuildType == MeshBuilder_Type.proceduralGrid) {
					meshBuilder.proceduralGridParameters.flipX = randomizer.NextDouble () > 0.5;
				}
			}

		}

		if (sprites.Length > 0) {

			if (spriteRenderer) {
				// Next's upper bound is exclusive, so every index from 0 to Length - 1 can be
				// picked.
				spriteRenderer.sprite = sprites [randomizer.Next (0, sprites.Length)];
			}else if (meshBuilder != null) {

				switch (meshBuilder.MeshBuildType) {
				case MeshBuilder_Type.proceduralGrid:
					meshBuilder.proceduralGridParameters.sprite = sprites [randomizer.Next (0, sprites.Length)];

					break;

				case MeshBuilder_Type.sprite:
					meshBuilder.spriteParameters.sprite = sprites [randomizer.Next (0, sprites.Length)];
					break;
				case MeshBuilder_Type.fromMeshParameter:
					ApplyUV fromMeshBuilder = GetComponent<ApplyUV> ();
					if (fromMeshBuilder) {
						fromMeshBuilder.sprite = sprites [randomizer.Next (0, sprites.Length)];
					}
					break;
				}
			}


		}

	}

    /// <summary>
    /// Sharing one seeded generator lets a caller reproduce the same results when objects are
    /// randomized in the same order. Init keeps this generator because it is no longer null.
    /// </summary>
    public void InitRandomizer(System.Random randomizer)
    {
        this.randomizer = randomizer;
        Randomize();
    }
}
