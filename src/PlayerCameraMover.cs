/*
 * Each physics step, asks the PlayerCamera singleton, if one exists, to apply this frame's forces.
 */
using UnityEngine;

public class PlayerCameraMover : MonoBehaviour {
    public void FixedUpdate()
    {
        if (SingletonNoEdit<PlayerCamera>.singleton)
        {
            SingletonNoEdit<PlayerCamera>.singleton.ApplyCurrentFrameForces();
        }
    }
}
