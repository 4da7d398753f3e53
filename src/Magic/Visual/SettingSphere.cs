/*
 * Defines a circular influence zone whose intensity is full inside a main radius and fades
 * smoothly to zero over a further blend distance. StartVisible captures the position and inverse
 * scale once and clamps the radii. GetIntensityAt then gives the strength at any world point.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
	[ExecuteInEditMode]
	public class SettingSphere : UpdateOnVisible
	{
		public bool isActive;
		public float main = 70.0f;
		public float blend = 30.0f;
		public float intensity = 1f;
		float blendInv = 1.0f;

		Vector2 position2D;
		float scaleInv;
		
		public override void StartVisible()
		{

			getAllRenderer = false;
			// Distances are divided by the larger of the x and y scales, so at scale 2 a world
			// distance of 170 counts as 85.
			scaleInv = 1 / Mathf.Max(transform.localScale.x,transform.localScale.y);
			UpdateVariables();


		}

		void UpdateVariables()
		{

			position2D = transform.position;
			// Radii below 0.1 are raised to 0.1, which also keeps blendInv finite.
			main = Mathf.Max(0.1f, main);
			blend = Mathf.Max(0.1f, blend);
			blendInv = 1.0f / blend;
			// Past main + blend the intensity is zero, so that sum is the culling radius.
			cullingRadius = main + blend;

		}

		public float GetIntensityAt(Vector2 wordPosition2D)
		{
			
			var dist = Vector2.Distance(wordPosition2D, position2D)*scaleInv;
			// Example: main 70, blend 30, intensity 1, scaled distance 85 gives (85 - 70) / 30 =
			// 0.5 and a SmoothStep result of 0.5.
			return Mathf.SmoothStep(intensity, 0, Mathf.Max(0, dist - main) * blendInv);

		}

		public override void UpdateVisible()
		{
			
		}


	}
}
