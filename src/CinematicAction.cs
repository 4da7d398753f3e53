/*
 * On activation, runs the action picked in type on the player camera. Its one action calls
 * StopCineCoroutines with false.
 */
using UnityEngine;
using Magic.Helpers;
using VelveTec;
using Magic.Visual;

[AddComponentMenu("Activable/CinematicAction")]
public class CinematicAction : Activable
{
    public enum CinematicActionType
    {
        StopFollowCameraTarget = 0
    }

    public CinematicActionType type;

    
    public override void Activate()
    {

        switch (type)
        {
            case CinematicActionType.StopFollowCameraTarget:
                PlayerCamera.singleton.StopCineCoroutines(false);
                break;
        }

    }
}
