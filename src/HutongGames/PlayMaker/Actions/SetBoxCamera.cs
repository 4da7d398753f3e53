/*
 * Keeps the camera target on the point of a 2D box collider's bounds nearest to the players'
 * center while the state runs. OnEnter calls ChangeAllMovementMultiplier with cameraSpeedfactor
 * over toInfluenceTime. OnExit calls it with 1 over backToNormalTime, unless StopBox already ran
 * before a scene load. Each update turns off the camera's own target computation and sets the
 * target itself. An update can also finish the action when no players remain, pause it during
 * cinematics, or rescale the box with camera zoom.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Camera")]
	[Tooltip("Make camera stuck inside a box.")]
	[HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetBoxCamera : ComponentAction<BoxCollider2D>
	{
		[RequiredField]
		public FsmOwnerDefault boxCameraObject;
		[Tooltip("How fast the camera will go to target on box")]
		public FsmFloat cameraSpeedfactor = 1f;
		[Tooltip("How much time to go to remove normal camera movement")]
		public FsmFloat toInfluenceTime;
		[Tooltip("How much time to go back to normal camera movement")]
		public FsmFloat backToNormalTime;
		[Tooltip("offset always applied to camera target")]
		public FsmVector2 offset;
		[Tooltip("if set to true use camerapath to add more weight to advanced players for centerOfPlayer computing")]
		public FsmBool usePlayerWeightFromCameraPath;
		public FsmBool desactivateWhenNoPlayerLeft;
		[Tooltip("should it works during cinematics?")]
		public FsmBool activatedDuringCine;

		/// <summary>
		/// when changing scales by zoom, you can choose to apply on x axis or on y axis
		/// move with camera zoom
		/// </summary>
		[Header("Change scale withCamZoom")]
		public bool changeScaleWithCamZoom;
		/// <summary>
		/// Zoom limits are camera z values; with the defaults, -100 is further out than -50, so
		/// maxCamZoom is the lower number.
		/// </summary>
		public float minCamZoom = -50;
		// on min cam zoom
		public float scaleXRatioOnMinCamZoom = 1f;
		public float scaleYRatioOnMinCamZoom = 1f;
		public float maxCamZoom = -100;
		// on max cam zoom
		public float scaleXRatioOnMaxCamZoom = 0.5f;
		public float scaleYRatioOnMaxCamZoom = 0.5f;
		// speed to reach it
		public float changeScaleSpeedX = 5;
		public float changeScaleSpeedY = 5;
		public bool applyX, applyY;

		/// <summary>
		/// Set by StopBox so OnExit skips restoring the movement multiplier.
		/// </summary>
		bool stoppedBox;
		BoxCollider2D myCol;
		bool wasActive = true;
		bool firstTime;

		public override void Awake()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(boxCameraObject);
			if (!UpdateCache(go))
			{
				Finish();
				return;
			}

			myCol = go.GetComponent<BoxCollider2D>();
			if (!myCol)
			{
				FsmDebugUtility.Log("No BoxCollider2D in SetBoxCamera ");
			}
		}

		public override void OnEnter()
		{
			EventManager.AddListener(CustomMessage.BeforeSceneLoading, StopBox);

			firstTime = true;
            PlayerCamera.ChangeAllMovementMultiplier(SingletonNoEdit<PlayerCamera>.singleton.GetMaxAllMovementMultiplier() * 0.5f, cameraSpeedfactor.Value, toInfluenceTime.Value, PlayerCamera.AllMov.both);
		}

		public override void OnExit()
		{
			EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, StopBox);
			// The listener is already removed above, so an early return here doesn't leave it
			// registered.
			if (!Active || !SingletonNoEdit<PlayerCamera>.singleton)
			{
				return;
			}
			if (!stoppedBox)
			{
				PlayerCamera.ChangeAllMovementMultiplier(SingletonNoEdit<PlayerCamera>.singleton.GetMaxAllMovementMultiplier() * 0.5f, 1f, backToNormalTime.Value, PlayerCamera.AllMov.both);
			}
			SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
			stoppedBox = false;
		}

		public void StopBox(object param = null)
		{
			stoppedBox = true;
			SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
			Finish();
		}

		public override void OnUpdate()
		{
			if (myCol && !Finished)
			{
				// remove when there is no player left
				if (desactivateWhenNoPlayerLeft.Value && PlayerNetSpawner.SpawnedPlayers.Count <= 0)
				{
					// Restores the multiplier here because finishing on this path goes through
					// OnExit only while the action is still active.
					PlayerCamera.ChangeAllMovementMultiplier(SingletonNoEdit<PlayerCamera>.singleton.GetMaxAllMovementMultiplier() * 0.5f, 1f, backToNormalTime.Value, PlayerCamera.AllMov.both);
					Finish();
					return;
				}

				// remove when desactivateduringcine (no activated during cinematic)
				if (!activatedDuringCine.Value && CinematicManager.isInCinematic)
				{
					wasActive = false;
					return;
				}
				// After a cinematic pause the multiplier call is made again, this time with 0 as
				// its first argument.
				if (!wasActive)
				{
					PlayerCamera.ChangeAllMovementMultiplier(0f, cameraSpeedfactor.Value, toInfluenceTime.Value, PlayerCamera.AllMov.both);
				}
				wasActive = true;

				
				// force camera still behiaviour
				SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = false;


				// find closest point on box and set it as camera target
				Vector2 centerOfP = PlayerCamera.FindCurrentPlayersCenterPoint(usePlayerWeightFromCameraPath.Value);
				// Bounds.ClosestPoint returns the point unchanged when it is inside the box, so
				// the camera follows the players freely inside and is clamped at the edges.
				Vector2 closestPointOnBox = myCol.bounds.ClosestPoint(centerOfP);
				// The offset applies only while at least one player is spawned; with none, the
				// target sits exactly on the box.
				Vector2 finalPoint = closestPointOnBox + (PlayerNetSpawner.SpawnedPlayers.Count <= 0 ? Vector2.zero : offset.Value);
				SingletonNoEdit<PlayerCamera>.singleton.SetCamTarget(finalPoint);

				if (firstTime)
				{
					firstTime = false;
				}

                if (changeScaleWithCamZoom)
                {
                    UpdateScale();
                }
            }
        }

        /// <summary>
        /// Maps the clamped zoom to a 0..1 ratio and blends each scale between its two ratios. With
        /// the defaults, z = -75 gives -25 / -50 = 0.5, so x scale = 1 - 0.5 * 0.5 = 0.75. The Lerp
        /// by deltaTime * speed moves only part of the way each frame.
        /// </summary>
        private void UpdateScale()
        {
            // get camZoom and clamp
            float actualZoom = SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition().z;
            // Clamp takes maxCamZoom as the lower bound because it is the more negative value.
            actualZoom = Mathf.Clamp(actualZoom, maxCamZoom, minCamZoom);

            // for 0 to 1
            // why min zoom is at +? easier to tweak..
            float totalZoomDist = (maxCamZoom - minCamZoom);
            float dist = (actualZoom - minCamZoom);
            float ratioDist = Mathf.Clamp(dist / totalZoomDist, 0, 1);

            // find xScale with the zoomRatio
            float diffWhenMaxZoom = scaleXRatioOnMinCamZoom - scaleXRatioOnMaxCamZoom;
            float scaleXToApply = scaleXRatioOnMinCamZoom - diffWhenMaxZoom * ratioDist;
            float diffWhenMinZoom = scaleYRatioOnMinCamZoom - scaleYRatioOnMaxCamZoom;
            float scaleYToApply = scaleYRatioOnMinCamZoom - diffWhenMinZoom * ratioDist;

            // apply scale with speed
            float xScaleToSet = applyX ? Mathf.Lerp(myCol.transform.localScale.x, scaleXToApply, Time.deltaTime * changeScaleSpeedX) : myCol.transform.localScale.x;
            float yScaleToSet =  applyY ? Mathf.Lerp(myCol.transform.localScale.y, scaleYToApply, Time.deltaTime * changeScaleSpeedY) : myCol.transform.localScale.y;
            // Only the axes with applyX or applyY set change; z is kept.
            myCol.transform.localScale = new Vector3(xScaleToSet, yScaleToSet, myCol.transform.localScale.z);
        }
	}

}
