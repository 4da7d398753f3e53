/*
 * Before its camera renders, fills the active render target with another camera's target texture,
 * drawn through a material built from the assigned shader.
 */
using UnityEngine;

[ExecuteInEditMode]
public class                                    BackgroundFromRT : MonoBehaviour
{
	public Shader                               shader;
	Material                                    clearMat;

	public Camera                               cameraBackground;

	void                                        OnEnable()
	{
		clearMat = new Material(shader);
	}

	void                                        OnDisable()
	{
		// Each enable creates a fresh material, so each disable destroys it.
		if (clearMat)
		{
			DestroyImmediate(clearMat);
		}
	}

	void                                        OnPreRender()
	{
		if (cameraBackground)
		{
			clearMat.SetTexture("_MainTex", cameraBackground.targetTexture);
			Graphics.Blit(null, RenderTexture.active, clearMat);
		}
	}
}
