using UnityEngine;


/// <summary>
/// Call <see cref="PlayerCamera.InitializeCamera(PlayerInformations.PlayerData)"/> on camera singleton when activated
/// </summary>
[AddComponentMenu("Activable/ResetCamera")]
public class ResetCameraActivable : Activable
{
	public override void Activate()
	{
		var cam = SingletonNoEdit<PlayerCamera>.singleton;

		cam.InitializeCamera();
	}

	public override void Deactivate()
	{
		// nothing
	}

	public override void Stop()
	{
		// nothing
	}
}
