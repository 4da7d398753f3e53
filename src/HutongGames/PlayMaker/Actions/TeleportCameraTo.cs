/*
 * Jumps the camera to a target object's position, keeping the camera's current z unless zToo is
 * set, then finishes. When the target is missing, nothing moves but the action still finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Camera")]
    [Tooltip("Teleport camera to target")]
    public class TeleportCameraTo : FsmStateAction
    {

        public FsmOwnerDefault target;
        public bool zToo;
        public bool cutTriggers;
        public bool smoothSpeedAfterTeleport = true;

        public override void OnEnter()
        {
            GameObject targetObject = Fsm.GetOwnerDefaultTarget(target);
			if(targetObject)
			{
                Vector3 newCameraPos = targetObject.transform.position;
                if (!zToo)
                {
                    newCameraPos.z = SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true).z;
                }
                // important!
                SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(newCameraPos, cutTriggers);
                // The block is released right after being set, so the jump happens once and
                // doesn't hold the camera in place.
                SingletonNoEdit<PlayerCamera>.singleton.StopBlockPosition();
                if (smoothSpeedAfterTeleport)
                {
                    // Makes a second ChangeAllMovementMultiplier call with 0, 1 and 2 s after the
                    // jump.
                    PlayerCamera.ChangeAllMovementMultiplier(0f, 1f, 2f, PlayerCamera.AllMov.both, true);
                }
            }
            Finish();
        }

    }
}
