/*
 * Switches the camera to one CameraPath and mode, disabling every other cached path, or turns
 * camera path use off. The path list is static, so it is filled by the first instance's Awake and
 * shared by all instances.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Magic/Camera")]
	[Tooltip("Change the current camera path or set the camera not to use any")]
	public class ChangeCameraPath : FsmStateAction
    {
        private static CameraPath[] paths;

		public bool useCameraPath;
		public bool hidePathAtStart = true;

		public CameraPath newCameraPath;
		public CameraPath.CameraPathMode cameraPathType;

        public override void Awake()
        {
            if(paths == null)
            {
                // FindObjectsOfType returns only active objects, and the list is never refreshed,
                // so paths that appear later are not in it.
                paths = GameObject.FindObjectsOfType<CameraPath>();
            }
            if(useCameraPath && newCameraPath != null)
            {
                // With hidePathAtStart the chosen path starts disabled here; it is enabled again in
                // OnEnter anyway.
                newCameraPath.enabled = !hidePathAtStart;
            }
        }

        public override void OnEnter()
		{
			if (useCameraPath)
			{
				if (!newCameraPath)
					return;
                foreach (var path in paths)
                {
                    // Entries destroyed since the lookup compare as null and are skipped.
                    if (path)
                    {
                        path.enabled = false;
                    }
                }
                // The chosen path is enabled after the loop, because the loop may have just
                // disabled it.
                newCameraPath.enabled = true;
				CameraPath.SetNewCameraPath(newCameraPath);
				CameraPath.SetNewCameraPathMode( cameraPathType );
			}
			else
			{
				CameraPath.UseCameraPath = false;
			}
			Finish();
		}
	}
}
