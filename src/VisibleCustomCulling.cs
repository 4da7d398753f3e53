/*
 * Tracks whether one bounding sphere around this object is seen by a camera chosen from the art
 * quality setting. As that changes, it adds or removes one from the linked UpdateOnVisible's
 * visible renderer counter. Initialize supplies the radius, offset and link before Start builds
 * the culling group, and OnDestroy disposes it.
 */
using UnityEngine;
using Magic.Visual;

public class VisibleCustomCulling : MonoBehaviour, IExcludes_UpdateOnVisibleComponents
{
	public CullingGroup cullingGroup;
	public UpdateOnVisible upvis;
	public float cullingRadius;
	public Vector3 cullingPosition;

	public void Initialize (float cullingRadius, Vector3 cullingPosition, UpdateOnVisible upvis)
	{
		this.cullingRadius = cullingRadius;
		this.cullingPosition = cullingPosition;
		this.upvis = upvis;
	}

	public void Start ()
	{
		Camera cullingCamera;

		switch (SingletonMagic<ArtSettingManager>.singleton.quality) {
		case ArtSettingManager.eQualitySetting.Full:
			cullingCamera = ArtSettingManager.mainCameraComponent;
			break;
		case ArtSettingManager.eQualitySetting.EverythingButNotBlur:
			cullingCamera = ArtSettingManager.DepthOfFieldComponent.playgroundCamera;
			break;
		// Lower qualities pick by depth: objects farther than the background distance use the main
		// camera, and nearer ones use the playground camera.
		default:
			if (transform.position.z > ArtSettingManager.ArtsettingScene.backgroundDistance)
				cullingCamera = ArtSettingManager.mainCameraComponent;
			else
				cullingCamera = ArtSettingManager.DepthOfFieldComponent.playgroundCamera.GetComponent<Camera> ();
			break;
		}

		// Disposing an earlier group lets Start run again without leaving an old subscription
		// behind.
		if (cullingGroup != null) {
			DisposeCullingGroup ();
		}
		cullingGroup = new CullingGroup ();

		cullingGroup.targetCamera = cullingCamera;
		// The radius grows with the larger of the x and y scales, so radius 2 at scale (3, 1.5)
		// gives 6. The sphere is placed once here and does not follow later moves.
		float _max = Mathf.Max (transform.localScale.x, transform.localScale.y);
		cullingGroup.SetBoundingSpheres (new BoundingSphere[] {
			new BoundingSphere(transform.TransformPoint(cullingPosition), cullingRadius * _max)

		});
		cullingGroup.SetBoundingSphereCount (1);
		cullingGroup.onStateChanged += OnStateChange;


	}

	void OnStateChange (CullingGroupEvent sphere)
	{
		if (!upvis)
			return;

		if (sphere.isVisible) {
			// Each visibility change moves the shared counter by exactly one.
			upvis.visibleRendererCounter++;
		}
		else {
			upvis.visibleRendererCounter--;
		}
	}

	void OnDestroy ()
	{
		if (cullingGroup != null) {
			DisposeCullingGroup ();
		}
	}

	void DisposeCullingGroup ()
	{
		cullingGroup.onStateChanged -= OnStateChange;

		cullingGroup.Dispose ();
		cullingGroup = null;
	}

}
