/*
 * Each LateUpdate places toMove in the playground camera's world where uiPosition appears on
 * screen through the UI camera. The mapping goes through viewport coordinates, and the object's
 * own z is kept unless moveZ is set.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;
public class MoveInFrontOfGameCamera : MonoBehaviour {
    public Transform uiPosition;
    public Transform toMove;
    public bool moveZ;

    private void LateUpdate()
    {
        if(toMove && uiPosition)
        {
            var uiCam = PlayerUI.GetPlayerUI().uiCamera;
            var playgroundCam = PlayerCamera.singleton.cameraCompPlayground;
            if (playgroundCam && uiCam)
            {
                var oldz = toMove.position.z;

                var viewportPosition = uiCam.WorldToViewportPoint(uiPosition.position);
                // The depth is the negated camera z, which puts the point on the z = 0 plane when
                // the camera looks along the world z axis.
                viewportPosition.z = -playgroundCam.transform.position.z;

                Vector3 newUIPosition = playgroundCam.ViewportToWorldPoint(viewportPosition);
                if (!moveZ)
                {
                    newUIPosition.z = oldz;
                }
                toMove.position = newUIPosition;
            }
        }
    }
}
