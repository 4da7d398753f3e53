using Magic.Helpers;
using UnityEngine;

/// <summary>
/// An activable to trigger a camShake
/// </summary>
[AddComponentMenu("Activable/ShakeCamActivable")]
public class ShakeCamActivable : Activable
{
	[Tooltip("Shake cam Type.\n " +
		"-Normal will apply movement on X and Y, during duration \n " +
		"-OnlyX only apply movement on X coordinate \n " +
		"-OnlyY only apply movement on Y coordinate \n " +
		"-Infinite shake cam will last until being desactivated")]
	[CustomToolTip(true, "shakeCamDescription")]
	public ShakeCam.ShakeCamType shakeCamType;

	[HideInInspector]
	public string shakeCamDescription;

	public ShakeCam.ShakeCamPreset shakeCamPreset = ShakeCam.ShakeCamPreset.normal;

	public void OnValidate()
	{
		shakeCamDescription = 
			"Start Shake Cam On Activate. Stop Current ShakeCam on Deactivate \n";
		switch (shakeCamType)
		{
			case ShakeCam.ShakeCamType.normal:
				shakeCamDescription += "Normal : will apply movement on X and Y, during duration";
				break;
			case ShakeCam.ShakeCamType.onlyX:
				shakeCamDescription += "OnlyX : will apply movement only on X coordinate, during duration";
				break;
			case ShakeCam.ShakeCamType.onlyY:
				shakeCamDescription += "OnlyY : will apply movement only on Y coordinate, during duration";
				break;
			case ShakeCam.ShakeCamType.infinite:
				shakeCamDescription += "Infinite: Apply movement on X and Y, will last until being Deactivate";
				break;
			default:
				break;
		}
	}

	[Tooltip("If set to true, use new curves for cam shake")]
	public bool overrideMovementCurves;
	public ShakeCam.OverridePreset animationCurveChanges;
	public bool shakeOnlyIfVisible = false;

	private bool isActivatedPreviously;

	public override void Activate()
	{
		if (!shakeOnlyIfVisible
			|| (shakeOnlyIfVisible && SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(transform.position)))
		{
			ShakeCam.ShakeCamInstance.StartCamShakeType(
				shakeCamType,
				shakeCamPreset,
				overridePreset: overrideMovementCurves ? animationCurveChanges : null
			);
			isActivatedPreviously = true;
		}
	}

	public override void Deactivate()
	{
		if (!isActivatedPreviously)
		{
			return;
		}
		ShakeCam.ShakeCamInstance.StopCamShake();
		isActivatedPreviously = false;
	}
}
