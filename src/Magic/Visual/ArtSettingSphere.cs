/*
 * Defines a circular zone of influence for an ArtSetting. A trigger CircleCollider2D on layer 11
 * spans main plus blend, and GetIntensity returns intensity inside main, easing to zero across the
 * blend band. SynchornizeCollider reapplies the limits on start and on each inspector edit, and
 * the collider's enabled state follows the component's.
 */
using System;
using UnityEngine;

#region Namespace
namespace Magic.Visual
{
#endregion Namespace
	#region Class
	[ExecuteInEditMode]
	public class ArtSettingSphere : MonoBehaviour
	{
		#region Fields
		public ArtSetting artsetting;

		[Header("Radius Sphere")]
		public float main = 100.0f;
		public float blend = 100.0f;

		[Range(0.0f, 1.0f)]
		public float intensity = 1.0f;

		private CircleCollider2D circle2D;
		private Vector2 position2D;
		private float scale;
		private float scaleInv;
		private float blendInv = 1.0f;

		public bool disableAutoNaming;
		#endregion Fields

		#region Methods
		private void Start()
		{
			circle2D = GetComponent<CircleCollider2D>();
			if (!circle2D)
			{
				circle2D = gameObject.AddComponent<CircleCollider2D>();
			}

			circle2D.hideFlags = HideFlags.HideInInspector;
			circle2D.isTrigger = true;
			gameObject.layer = 11;

			SynchornizeCollider();
		}

		private void OnEnable()
		{
			if (circle2D)
			{
				circle2D.enabled = true;
			}
		}

		private void OnDisable()
		{
			if (circle2D)
			{
				circle2D.enabled = false;
			}
		}

		private void OnDestroy()
		{
			if (circle2D)
			{
				// Makes the collider visible in the inspector again if it outlives this component.
				circle2D.hideFlags = HideFlags.None;
			}
		}

		private void OnValidate()
		{
			if (artsetting && !disableAutoNaming)
			{
				gameObject.name = artsetting.name;
			}

			SynchornizeCollider();
		}

		private void SynchornizeCollider()
		{
			if (!circle2D)
			{
				return;
			}

			Transform trans = GetComponent<Transform>();

			// scaleInv turns world distances back into local units using the larger of the x and y
			// scales.
			scale = Mathf.Max(trans.localScale.x, trans.localScale.y);
			scaleInv = 1.0f / scale;

			// Clamping both radii to at least 1 keeps blendInv finite.
			main = Mathf.Max(1.0f, main);
			blend = Mathf.Max(1.0f, blend);

			// With zero intensity the sphere contributes nothing, so its collider is switched off.
			circle2D.enabled = intensity != 0.0f && enabled;
			circle2D.radius = main + blend;

			blendInv = 1.0f / blend;
		}

		public float GetIntensity(Vector2 hit)
		{
			position2D = transform.position;
			var distance = Vector2.Distance(hit, position2D) * scaleInv;

			// With main 100, blend 100 and unit scale, a hit 150 away gives t 0.5 and half the
			// intensity; at 200 or beyond t clamps and 0 is returned.
			return Mathf.SmoothStep(intensity, 0.0f, Mathf.Max(0, distance - main) * blendInv);
		}
		#endregion Methods
	}
	#endregion Class
}
