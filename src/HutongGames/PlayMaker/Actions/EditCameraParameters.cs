using System.Runtime;
using UnityEngine;
using static Magic.Visual.BrownianMotion;
using Magic.Helpers;
#if DEBUG
using UnityEngine.Profiling;
#endif

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Camera")]
	[Tooltip("Change camera parameters.")]
    public class EditCameraParameters : FsmStateAction
	{
        static PositionMoveParams oldAnimateMove;
        static RotationMoveParams oldAnimateRotate;
        static PlayerCamera cam;
        static bool oldCanTakeInterpolateTriggerDuringCine;
        static bool oldCanCameraFrameDuringCine;
        static float lastTimeToKillPlayerOffCam;
        static bool lastCameraKillEveryOneValue;
        static bool lastCameraKillValue;
        static bool lastCamTeleportPlayers;
        static bool lastNoOffCamCheck;

        [Tooltip("If check, values will be changed back to what they were before the last changes.")]
        public bool restoreParameters;

        public bool editRandomMove;
        public bool _enablePositionNoise;
        public float _positionFrequency;
        public float _positionAmplitude;
        public Vector3 _positionScale;
        public int _positionFractalLevel;
        public bool _enableRotationNoise;
        public float _rotationFrequency;
        public float _rotationAmplitude;
        public Vector3 _rotationScale;
        public int _rotationFractalLevel;

        public bool editCanInterpolateDuringCine;
        public bool canInterpolate;

        public bool editCanCameraFrameDuringCine;
        public bool newCanCameraFrameDuringCine;

        public bool editOffCamBehaviour;
        public float time;
        public bool evenFirstPlayer;
        public bool killPlayers;
        public bool teleportPlayers;
        public bool noOffCamCheck;

        PositionMoveParams animateMove;
        RotationMoveParams animateRotate;

        public override void Awake()
        {
            cam = SingletonNoEdit<PlayerCamera>.singleton;
            SetRandomMovesOldValues();
            SetOffCamBehaviourOldValues();
            SetCanInterpolateOldValues();
            SetCanCameraFrameOldValues();

            animateMove = new PositionMoveParams
            {
                _enablePositionNoise = _enablePositionNoise,
                _positionFrequency = _positionFrequency,
                _positionAmplitude = _positionAmplitude,
                _positionScale = _positionScale,
                _positionFractalLevel = _positionFractalLevel
            };

            animateRotate = new RotationMoveParams
            {
                _enableRotationNoise = _enableRotationNoise,
                _rotationFrequency = _rotationFrequency,
                _rotationAmplitude = _rotationAmplitude,
                _rotationScale = _rotationScale,
                _rotationFractalLevel = _rotationFractalLevel
            };
        }

        public override void OnEnter()
        {
            if (restoreParameters)
			{
                RestoreValues();
            }
			else
			{
                SetNewValues();
            }
            Finish();
        }

        void SetNewValues()
        {
            cam = SingletonNoEdit<PlayerCamera>.singleton;

            if (editRandomMove && cam.cameraRandomMove)
			{
                SetRandomMovesOldValues();
                cam.cameraRandomMove.move = animateMove;
                cam.cameraRandomMove.rotate = animateRotate;
            }

            if (editOffCamBehaviour)
			{
                SetOffCamBehaviourOldValues();
                cam.MaxTimeOffCam = time;
                cam.CameraTeleportEvenFirstPlayerOff = evenFirstPlayer;
                cam.PlayerOffCamAreKilled = killPlayers;
                cam.TeleportOffCamPlayers = teleportPlayers;
                cam.NoOffCamCheck = noOffCamCheck;
            }

            if (editCanInterpolateDuringCine)
			{
                SetCanInterpolateOldValues();
                cam.CanTakeInterpolateTriggerDuringCine = canInterpolate;
                if (!canInterpolate)
				{
                    CinematicManager.CameraSwitching.ResetChangesFromTrigger(2f);
                }
            }

            if (editCanCameraFrameDuringCine)
			{
                SetCanCameraFrameOldValues();
                cam.CanTakeCameraFrameDuringCine = newCanCameraFrameDuringCine;
            }
        }

        void SetRandomMovesOldValues()
        {
            if (!cam)
			{
                cam = SingletonNoEdit<PlayerCamera>.singleton;
            }
            if (cam && cam.cameraRandomMove)
			{
                oldAnimateMove = new PositionMoveParams();
                oldAnimateRotate = new RotationMoveParams();

                oldAnimateMove = cam.cameraRandomMove.move;
                oldAnimateRotate = cam.cameraRandomMove.rotate;
            }
        }

        void SetOffCamBehaviourOldValues()
        {
            if (!cam)
			{
                cam = SingletonNoEdit<PlayerCamera>.singleton;
            }
            if (!cam)
			{
                return;
            }

            lastTimeToKillPlayerOffCam = cam.MaxTimeOffCam;
            lastCameraKillEveryOneValue = cam.CameraTeleportEvenFirstPlayerOff;
            lastCameraKillValue = cam.PlayerOffCamAreKilled;
            lastCamTeleportPlayers = cam.TeleportOffCamPlayers;
            lastNoOffCamCheck = cam.NoOffCamCheck;
        }

        void SetCanInterpolateOldValues()
        {
            if (!cam)
			{
                cam = SingletonNoEdit<PlayerCamera>.singleton;
            }
            oldCanTakeInterpolateTriggerDuringCine = cam.RealCanTakeInterpolateTriggerDuringCine;
        }

        void SetCanCameraFrameOldValues()
        {
            if (!cam)
			{
                cam = SingletonNoEdit<PlayerCamera>.singleton;
            }
            oldCanCameraFrameDuringCine = cam.RealCanTakeCameraFrameDuringCine;
        }

        void RestoreValues()
        {
            if (!cam)
			{
                cam = SingletonNoEdit<PlayerCamera>.singleton;
            }

            if (cam.cameraRandomMove)
			{
                cam.cameraRandomMove.move = oldAnimateMove;
                cam.cameraRandomMove.rotate = oldAnimateRotate;
            }
            cam.MaxTimeOffCam = lastTimeToKillPlayerOffCam;
            cam.CameraTeleportEvenFirstPlayerOff = lastCameraKillEveryOneValue;
            cam.PlayerOffCamAreKilled = lastCameraKillValue;
            cam.TeleportOffCamPlayers = lastCamTeleportPlayers;
            cam.NoOffCamCheck = lastNoOffCamCheck;
            cam.CanTakeInterpolateTriggerDuringCine = oldCanTakeInterpolateTriggerDuringCine;
            cam.CanTakeCameraFrameDuringCine = oldCanCameraFrameDuringCine;

            if (!oldCanTakeInterpolateTriggerDuringCine)
			{
                CinematicManager.CameraSwitching.ResetChangesFromTrigger(2f);
            }
        }

	}

}
