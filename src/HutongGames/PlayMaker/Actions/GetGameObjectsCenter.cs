/*
 * Computes a center point for the GameObjects in an array and stores it as a Vector2, once or
 * every frame when everyFrame is set.
 */
using UnityEngine;
using System.Linq;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector2)]
	[Tooltip("Get the center point of a list of game objects.")]
	public class GetGameObjectsCenter : FsmStateAction
	{
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray gameObjects;
		
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeResult;

		public bool everyFrame;

		public override void OnEnter()
		{
			GetCenter();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			GetCenter();
		}

		private void GetCenter()
		{
			if (storeResult.IsNone)
			{
				return;
			}

			// OfType skips null and non-GameObject entries; positions are cast to Vector2, which
			// drops z.
			var positions = gameObjects.Values.OfType<GameObject>().Select(go => (Vector2)go.transform.position);

			storeResult.Value = MagicGeometry.GetCenterOf(positions);
		}
	}
}
