/*
 * Has the player UI's menu manager show the owner-target GameObject as a menu, skipping a missing
 * target, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/UI")]
	public class ShowMenu : FsmStateAction
	{
		public FsmOwnerDefault menu;

		public override void OnEnter()
		{
			GameObject objectMenu = Fsm.GetOwnerDefaultTarget(menu);

			if (objectMenu)
			{
				PlayerUI.GetPlayerUI().menuManager.ShowMenu(objectMenu);
			}
			Finish();
		}
	}
}
