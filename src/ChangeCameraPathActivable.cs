using UnityEngine;
using Magic.Helpers;

[AddComponentMenu("Activable/ChangeCameraPathActivable")]
public class ChangeCameraPathActivable : Activable 
{
	public enum CameraPathMode
	{
		CameraPath = 0,
		NoCameraPath = 1
	}

	/// <summary>
	/// Change camera Path sur Activate
	/// </summary>
	public CameraPathMode mode;

	/// <summary>
	/// The new camera path
	/// </summary>
	[ShowOnCondition("mode", typeof(CameraPathMode), CameraPathMode.CameraPath)]
	public CameraPath newCameraPath;

	/// <summary>
	/// inactive au Start
	/// active au Activate
	/// </summary>
	[Tooltip("Hide playerpath at start so it's not considered main cameraPath")]
	[ShowOnCondition("mode", typeof(CameraPathMode), CameraPathMode.CameraPath)]
	public bool holdingGameobjectStartActive;
	/// <summary>
	/// The new mode of camera path
	/// </summary>
	[ShowOnCondition("mode", typeof(CameraPathMode), CameraPathMode.CameraPath)]
	public CameraPath.CameraPathMode cameraPathType;

    /// <summary>
    /// A path that starts disabled is not picked up as the main camera path until Activate turns it
    /// on.
    /// </summary>
    public void Awake()
    {
        if (mode == CameraPathMode.CameraPath)
        {
            if (!newCameraPath)
                return;


            if (!holdingGameobjectStartActive)
            {
                newCameraPath.enabled = false;
            }
            else
            {

                newCameraPath.enabled = true;
            }
        }
    }
	public override void Activate ()
	{
		switch (mode)
		{
		case CameraPathMode.CameraPath:
			if (!newCameraPath)
			{
				return;
			}
            //Met a jour les path enlève les autres
            foreach (CameraPath camPath in FindObjectsOfType<CameraPath>())
            {
                camPath.enabled = false;
            }

            newCameraPath.enabled = true;
			CameraPath.SetNewCameraPath(newCameraPath);
			CameraPath.SetNewCameraPathMode(cameraPathType);
			break;
		case CameraPathMode.NoCameraPath:
			// Only turns camera path use off; the paths themselves keep their enabled state.
			CameraPath.UseCameraPath = false;
			break;
		
		}
		
	}
}
