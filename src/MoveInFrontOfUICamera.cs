/*
 * Each LateUpdate places toMove in the UI camera's world where worldPosition appears through the
 * playground camera. The mapping goes through viewport coordinates, and moveZ decides whether the
 * depth changes.
 */
using Magic.Helpers;
using UnityEngine;
public class MoveInFrontOfUICamera : MonoBehaviour
{
    public Transform worldPosition;
    public Transform toMove;
    public bool moveZ;

    private void LateUpdate()
    {
        if (toMove && worldPosition)
        {
            var uiCam = PlayerUI.GetPlayerUI().uiCamera;
            var playgroundCam = PlayerCamera.singleton.cameraCompPlayground;
            if (playgroundCam && uiCam)
            {
                var oldz = toMove.position.z;
                // The viewport z is the distance in front of the playground camera, and it is
                // reused unchanged as the distance in front of the UI camera.
                Vector3 viewportPosition = playgroundCam.WorldToViewportPoint(worldPosition.position);
                Vector3 newUIPosition = uiCam.ViewportToWorldPoint(viewportPosition);
                if (!moveZ)
                {
                    newUIPosition.z = oldz;
                }
                toMove.position = newUIPosition;
            }
        }
    }

    /// <summary>
    /// Uses cameraComp rather than cameraCompPlayground, always keeps the input z, and returns the
    /// input unchanged if either camera is missing.
    /// </summary>
    public static Vector3 GetUIPos(Vector3 worldPos)
    {
        var uiCam = PlayerUI.GetPlayerUI().uiCamera;
        var playgroundCam = PlayerCamera.singleton.cameraComp;
        if (playgroundCam && uiCam)
        {
            var oldz = worldPos.z;
            Vector3 viewportPosition = playgroundCam.WorldToViewportPoint(worldPos);
            Vector3 newUIPosition = uiCam.ViewportToWorldPoint(viewportPosition);
            newUIPosition.z = oldz;
            return newUIPosition;
        }

        return worldPos;
    }

}
