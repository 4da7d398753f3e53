/*
 * Declares a singleton that only stores settings for a camera tool. The settings are two camera
 * references with saved origin positions and rotations, a toggle key, flags for which camera
 * transforms to set, flags for aligning game cameras on stop and following while playing, and a
 * game camera offset.
 */
using UnityEngine;

namespace Magic.Tools
{
    public class CustomCameraTool : SingletonMagic<CustomCameraTool>
    {
        public UnityEngine.Camera primaryCamera;
        public UnityEngine.Camera secondaryCamera;
        public Vector3 primaryCameraOriginPos;
        public Quaternion primaryCameraOriginRot;
        public Vector3 secondaryCameraOriginPos;
        public Quaternion secondaryCameraOriginRot;
        /// <summary>
        /// Both flags are static, so they are shared by the class as a whole rather than held per
        /// component.
        /// </summary>
        public static bool skipEvents = false;
        public static bool enabledCameraTool = false;
        public KeyCode toggleKey = KeyCode.C;
        public bool setPrimaryCameraPosition = true;
        public bool setPrimaryCameraRotation = false;
        public bool setSecondaryCameraPosition = false;
        public bool setSecondaryCameraRotation = false;
        public bool enableGameViewCamera = true;
        public bool alignPrimaryGameCamOnStop = true;
        public bool alignSecondaryGameCamOnStop = true;
        public bool sceneCameraFollowWhenPlaying = true;
        public bool quietMode = false;
        public bool changeZPosition = false;
        public Vector3 gameCameraOffset = new Vector3(0, 0, 0);
        bool wasFollowingGameView;
    }
}
