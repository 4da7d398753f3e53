/*
 * Places a game object at a viewport position of the main camera, once on enter or every update
 * while follow is set. SetGoodPosition converts the 0..1 viewport coordinates at a depth equal to
 * the negated camera z, flattens z to 0 and adds the offset.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Camera")]
	[Tooltip("Set a gameobject to screen pos")]
	[HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]

	public class SetToScreenPos : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to move.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("If set to true, will follow until being out of state")]
		public bool follow;

		[Tooltip("screenPos, between 0 and 1")]
		public Vector2 screenPos;

		public Vector3 offset;

		GameObject toMove;

		public override void OnEnter()
		{
			toMove = Fsm.GetOwnerDefaultTarget(gameObject);
			if (toMove == null)
			{
				Finish();
				return;
			}

			SetGoodPosition();

			if (!follow)
			{
                Finish();
            }
		}

        public override void OnUpdate()
        {
			if (follow)
			{
				SetGoodPosition();
			}
        }

        void SetGoodPosition()
        {
            // Depth is the camera's distance along its view; with the camera at z = -75 facing +z,
            // depth 75 lands on the z = 0 plane.
            Vector3 targetScreenPos = Camera.main.ViewportToWorldPoint(new Vector3(screenPos.x, screenPos.y, -SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition().z));
            targetScreenPos.z = 0;
            targetScreenPos += offset;
            toMove.transform.position = targetScreenPos;
        }
	}

}
