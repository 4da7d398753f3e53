/*
 * Copies a Vector2 into the x and y of a Vector3 with z set to 0, once or every frame when
 * everyFrame is set; (2, 5) becomes (2, 5, 0).
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector2)]
	[Tooltip("Store a Vector2 XY component into a Vector3 XY component. The Vector3 z component is set to 0.")]
	public class Vector2toVector3 : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("The vector2")]
		public FsmVector2 vector2;

		[UIHint(UIHint.Variable)]
		[Tooltip("The vector3")]
		public FsmVector3 vector3;

		public bool everyFrame;

		/// <summary>
		/// Clears both variable references and returns to the convert-once default.
		/// </summary>
		public override void Reset()
		{
			vector2 = null;
			vector3 = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			ConvertVector2toVector3();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			ConvertVector2toVector3();
		}

		void ConvertVector2toVector3()
		{
			vector3.Value = new UnityEngine.Vector3(this.vector2.Value.x, this.vector2.Value.y, 0);
		}
	}
}
