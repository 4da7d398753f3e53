/*
 * Stores the enemy nearest to a given object in an FSM variable, once or every frame. Enemies come
 * from EnemiesManager.GetAllEnemies(false) and are mapped to their Custom2DController. Those in
 * the "WaitToAlive" animation are dropped unless waitToAliveToo is set.
 * TordeLinGeometry.GetClosestController then picks the nearest one to the owner's position.
 */
using System.Linq;

using HutongGames.PlayMaker;

using VelveTec;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get closest enemy to a given GameObject.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get closest player to a given GameObject.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetClosestEnemy : FsmStateAction
	{
		#region public members
		[RequiredField]
		public FsmOwnerDefault gameObject;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeEnemy;
		public bool waitToAliveToo;
		public bool everyFrame;
		#endregion

		#region Actions code
		/// <summary>
		/// Called when a state is activated in the editor
		/// </summary>
		public override void OnEnter()
		{
			FindClosest();

			if (!everyFrame)
			{
				base.Finish();
			}
		}

		/// <summary>
		/// Called at each tick of the FSM
		/// </summary>
		public override void OnUpdate()
		{
			FindClosest();
		}

		private void FindClosest()
		{
			if (this.storeEnemy.IsNone)
			{
				return;
			}

            // The output is cleared first, so it ends up null when the owner is missing or no
            // closest controller is returned.
            storeEnemy.Value = null;

			var enemies = EnemiesManager.MyInstance.GetAllEnemies(false).Select(enemy => enemy.GetComponent<Custom2DController>()).ToList();
            if (!waitToAliveToo)
			{
				// Filtering uses the current animation name, so an enemy counts as waiting only
				// while that exact animation plays.
				enemies.RemoveAll(enemy => enemy.GetCurrentAnimNameNoAlloc() == "WaitToAlive");
			}

			// The owner is resolved after the list is built. When it is null, storeEnemy keeps the
			// null set above.
			UnityEngine.GameObject gameobj = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
            if (gameobj == null)
            {
                return;
            }

            Custom2DController closest = TordeLinGeometry.GetClosestController(enemies, gameobj.transform.position);
			if (closest != null)
			{
                storeEnemy.Value = closest.gameObject;
			}
		}
		#endregion
	}
}
