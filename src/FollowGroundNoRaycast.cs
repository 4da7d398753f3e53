/*
 * Keeps this object on the ground under a Custom2DController, using values that the controller has
 * already measured rather than casting its own ray. On each LateUpdate it reads the controller's
 * average ground angle, eases its rotation toward it and turns its child particle emitters to
 * match. It then places itself at the controller's graphics position when grounded, or at that x
 * with the y of the last ground hit point when airborne. A valid hit also re-enables the listed
 * components if needed.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FollowGroundNoRaycast : MonoBehaviour,  INeedTransform
{

	public Custom2DController controllerToFollow;
	public bool followRotation = true;
	public Vector3 offset = Vector3.zero;
	public float smoothRotation = 15;

	[Header("Not On Ground yet")]
	public float raycastDist = 20;
	public float maxAngle = 60;
	public float smoothPosition = 0.5f;



	public Component[] toDesactivateWhenNoHit;
	public Magic.Visual.CastShadowModifier cast;


	[HideInInspector]
	public float lastGroundDistance;

	private float normalZValue;
	private GameObject lastObject;
	private Rigidbody2D lastRigid;
	private bool allActivated;
	private ParticleSystem[] emitters;

	// Use this for initialization
	public void Awake ()
	{
		if(cast == null)
		{
			cast = GetComponent<Magic.Visual.CastShadowModifier>();
		}
		// This starting local z is later written as the world z while airborne, which keeps the
		// depth fixed.
		normalZValue = transform.localPosition.z;
		allActivated = true;
		emitters = GetComponentsInChildren<ParticleSystem>();
		lastPos = transform.position;
	}

	public void LateUpdate()
	{
		if (controllerToFollow == null)
			return;

		lastGroundDistance = controllerToFollow.LastAvrgDistanceToGround;
		// NaN and -1 are both treated as no angle being available, and rotation is skipped.
		if(followRotation && !float.IsNaN(controllerToFollow.LastAverageAngle) && controllerToFollow.LastAverageAngle != -1)
		{
			float avrgAngle = controllerToFollow.LastAverageAngle;
			
			
			// Only the particle rotation uses the wrapped value: -30 becomes 330 degrees, about
			// 5.76 radians, while the transform uses the raw angle.
			if(avrgAngle < 0)
			{
				avrgAngle = 360 + avrgAngle;
			}
			// The factor is fixedDeltaTime times smoothRotation: for example, 0.02 × 15 closes 0.3
			// of the gap each frame.
			transform.rotation = Quaternion.Lerp(transform.rotation,Quaternion.Euler(0,0,controllerToFollow.LastAverageAngle),Time.fixedDeltaTime*smoothRotation);
			ApplyRotationToParticleEmitters(avrgAngle * Mathf.Deg2Rad);
		}
		var hit = controllerToFollow.LastHitToGround;
		if(hit.isValid)
		{
			if (!allActivated)
				SetActiveList(true);
			closestPointOnCollider = hit.pointB;
			if(controllerToFollow.IsGrounded)
			{
				transform.position = controllerToFollow.GetGraphicsTransformPosition();
			}
			else
			{
				transform.position = new Vector3(controllerToFollow.GetGraphicsTransformPosition().x,closestPointOnCollider.y,normalZValue);
			}
		}
	}
	Vector2 closestPointOnCollider;
	void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(closestPointOnCollider,0.5f);
	}

	void FollowGroundWithRaycast()
	{
		if(cast && cast.sprite)
			cast.sprite.enabled = false;
	}

	/// <summary>
	/// Null entries are skipped. SpriteRenderers are checked before MonoBehaviours, and other
	/// component types are left untouched.
	/// </summary>
	void SetActiveList(bool activate)
	{
		allActivated = activate;
		if(toDesactivateWhenNoHit != null)
		{
			foreach (var item in toDesactivateWhenNoHit)
			{
				if(item)
				{
					SpriteRenderer sr = item as SpriteRenderer;
					if(sr != null)
					{
						sr.enabled = activate;
					}
					else
					{
						MonoBehaviour mb = item as MonoBehaviour;
						if(mb != null)
							mb.enabled = activate;
					}
				}
			}
		}
	}
	Vector3 lastPos;

	/// <summary>
	/// Takes radians, as startRotation expects; the MainModule value writes through to its particle
	/// system.
	/// </summary>
	void ApplyRotationToParticleEmitters(float rotation)
	{
		foreach (var item in emitters)
		{
			ParticleSystem.MainModule main = item.main;
			main.startRotation = rotation;
		}
	}
	#region INeedTransform implementation
	void INeedTransform.SetNeededTransform (Transform t)
	{
		controllerToFollow = t.GetComponent<Custom2DController>();
	}

	void INeedTransform.SetOffset (Vector3 offset)
	{

	}
	#endregion
}
