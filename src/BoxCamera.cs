/*
 * While activated, pins the camera target to the point of this box's collider bounds nearest the
 * players' centre, and can resize the box with camera zoom. Activate and Deactivate each change
 * the camera's movement multiplier once, guarded by the activated flag. Update takes target choice
 * away from the camera each frame. Cinematics pause the box unless activatedDuringCine is set, and
 * wasActive records the pause so the multiplier is set again afterwards.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu("Activable/BoxCamera")]
[RequireComponent(typeof(BoxCollider2D))]
public class BoxCamera : Activable {

	[Tooltip("How much time to go to remove normal camera movement")]
	public float toInfluenceTime = 1;
	[Tooltip("How much time to go back to normal camera movement")]
	public float backToNormalTime = 1;
	[Tooltip("How fast the camera will go to target on box")]
	public float cameraSpeedfactor = 1;
	[Tooltip("should it works during cinematics?")]
	public bool activatedDuringCine = false;
	[Tooltip("offset always applied to camera target")]
	public Vector2 offset = Vector2.zero;
    [Tooltip("if set to true use camerapath to add more weight to advanced players for centerOfPlayer computing")]
	public bool usePlayerWeightFromCameraPath = true;
    public bool desactivateWhenNoPlayerLeft = false;

    /// <summary>
    /// Starts true so the first frame after Activate leaves the multiplier alone.
    /// </summary>
    bool wasActive = true;

    [Header("Change scale withCamZoom")]
    public bool changeScaleWithCamZoom = false;
    //MIN zoom
    public float minCamZoom = -50;
    public float scaleXRatioOnMinCamZoom = 1f;
    public float scaleYRatioOnMinCamZoom = 1f;
    //MAX Zoom
    public float maxCamZoom = -100;
    public float scaleXRatioOnMaxCamZoom = .5f;
    public float scaleYRatioOnMaxCamZoom = .5f;

    //Speed on change for X and Y
    public float changeScaleSpeedX = 5;
    public float changeScaleSpeedY = 5;

    public bool applyX = false;
    public bool applyY = false;

    BoxCollider2D myCol;
	bool activated = false;
	bool firstTime = false;
	// Use this for initialization
	void Start () {
		myCol = GetComponent<BoxCollider2D>();
		if (!myCol)
		{
			MagicDebug.DebugLog("No BoxCollider2D in BoxCamera " + gameObject.name);
		}
	}

	public override void Activate()
	{
		if (!activated)
		{
			activated = true;
			firstTime = true;
			// Requests half the camera's current maximum multiplier at cameraSpeedfactor over
			// toInfluenceTime.
			PlayerCamera.ChangeAllMovementMultiplier (PlayerCamera.singleton.GetMaxAllMovementMultiplier () * 0.5f, cameraSpeedfactor, toInfluenceTime, PlayerCamera.AllMov.both);
		}
	}

	public override void Deactivate()
	{
		if (activated)
		{
			activated = false;
			PlayerCamera.ChangeAllMovementMultiplier (PlayerCamera.singleton.GetMaxAllMovementMultiplier () * 0.5f, 1, backToNormalTime, PlayerCamera.AllMov.both);
			// Hands target choice back to the camera.
			PlayerCamera.singleton.GetCamTargetInUpdate = true;
		}
	}

	/// <summary>
	/// Unlike Deactivate, this leaves the movement multiplier untouched.
	/// </summary>
	public void StopBox()
	{
		activated = false;
		PlayerCamera.singleton.GetCamTargetInUpdate = true;
	}


	// Update is called once per frame
	void Update () {
		if (activated && myCol != null)
		{
			// The early return also skips the no-player check.
			if (!activatedDuringCine && CinematicManager.isInCinematic)
			{
				wasActive = false;
				return;
			}
			if (!wasActive)
			{
				// After a cinematic the multiplier goes to zero, not to the halved value Activate
				// uses.
				PlayerCamera.ChangeAllMovementMultiplier (0, cameraSpeedfactor, toInfluenceTime, PlayerCamera.AllMov.both);
			}
			wasActive = true;
            if (desactivateWhenNoPlayerLeft && PlayerNetSpawner.SpawnedPlayers.Count <= 0)
            {
                Deactivate();
                return;
            }
			PlayerCamera.singleton.GetCamTargetInUpdate = false;
			Vector2 centerOfPlayers = PlayerCamera.FindCurrentPlayersCenterPoint (usePlayerWeightFromCameraPath);
			// Bounds are axis aligned, and a centre inside them is returned unchanged. For
			// example, bounds x 0 to 10, y 0 to 5 and centre (12, 3) give (10, 3).
			Vector2 closestPointOnBox = myCol.bounds.ClosestPoint (centerOfPlayers);
			Vector2 newTarget = closestPointOnBox + (PlayerNetSpawner.SpawnedPlayers.Count <=0 ? Vector2.zero : offset);
			PlayerCamera.singleton.SetCamTarget (newTarget);
			if (firstTime)
			{
				firstTime = false;
			}
            if(changeScaleWithCamZoom)
            {
                UpdateScale();
            }
		}
	}

     /// <summary>
     /// Maps camera z to a 0 to 1 ratio between minCamZoom and maxCamZoom, then blends each scale
     /// ratio between its two zoom values. With the defaults, a z of -75 gives ratio 0.5 and scale
     /// 0.75.
     /// </summary>
     void UpdateScale()
    {
        // The clamp takes maxCamZoom as its lower bound, so maxCamZoom must stay below minCamZoom,
        // as -100 and -50 are.
        float camZoom = PlayerCamera.singleton.GetCameraCompPosition().z;
        //Clamp between min max zoom
        			camZoom = Mathf.Clamp(camZoom, maxCamZoom, minCamZoom);

        //echelle entre min max zoom
        float echelleCamZoom = maxCamZoom - minCamZoom;

        //position de cam sans le min zoom
        float camZoomWithoutMinZoom = camZoom - minCamZoom;
        //ratio de position compris entre 0 et 1;
        //ex: 0 = avant minCamZoom, 1 = apres max CamZoom
        float camZoomWithoutMinWithClamp = Mathf.Clamp( camZoomWithoutMinZoom / echelleCamZoom,0,1);

        //X
        float echelleCamZoomScaleX = scaleXRatioOnMinCamZoom - scaleXRatioOnMaxCamZoom;
        float newScaleX = scaleXRatioOnMinCamZoom - (echelleCamZoomScaleX * camZoomWithoutMinWithClamp);

        //Y
        float echelleCamZoomScaleY = scaleYRatioOnMinCamZoom - scaleYRatioOnMaxCamZoom;
        float newScaleY = scaleYRatioOnMinCamZoom - (echelleCamZoomScaleY * camZoomWithoutMinWithClamp);

        //Rend la valeur d'origine si on applique pas l'X
        float finalScaleX = applyX ?  Mathf.Lerp(transform.localScale.x, newScaleX, Time.fixedTime * changeScaleSpeedX) : transform.localScale.x;

        //Rend la valeur d'origine si on applique pas le Y
        float finalScaleY = applyY ? Mathf.Lerp(transform.localScale.y, newScaleY, Time.fixedTime * changeScaleSpeedY) : transform.localScale.y;

        // Mathf.Lerp clamps its factor to 1 and Time.fixedTime keeps growing, so after 0.2 s at
        // speed 5 the target scale is applied outright. The new scale also moves the bounds used
        // on the next frame.
        transform.localScale = new Vector3(finalScaleX, finalScaleY , transform.localScale.z);
    }

}
