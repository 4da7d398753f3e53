/*
 * Scrolls the named texture's offset on the shared material by uvAnimationRate per second,
 * applying it only while the renderer is enabled.
 */
using UnityEngine;

public class ScrollingUVs_Layers : MonoBehaviour
{
	public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
	public string textureName = "_MainTex";

	Vector2 uvOffset = Vector2.zero;
	
	void LateUpdate()
	{
		uvOffset += (uvAnimationRate * Time.deltaTime);
		if (GetComponent<Renderer>().enabled)
		{
			GetComponent<Renderer>().sharedMaterial.SetTextureOffset(textureName, uvOffset);
		}
	}
}
