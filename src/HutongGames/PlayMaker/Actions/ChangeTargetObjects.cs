/*
 * Replaces, extends or shrinks the target list of the TargetObjectsManager singleton with the
 * given transforms, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Set the objects some enemies will use.")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ChangeTargetObjects : FsmStateAction
	{
		public enum ActionType { Set, Add, Remove }

		public Transform[] allTarget;
		public ActionType action;

		public override void OnEnter()
		{
			switch (action)
			{
				case ActionType.Set:
					// Set empties the manager first, so only allTarget remains afterwards. Add
					// keeps the existing targets, and Remove takes out each given one.
					TargetObjectsManager.singleton.Clear();
					for (int i = 0; i < allTarget.Length; i++)
					{
						TargetObjectsManager.singleton.AddTarget(allTarget[i]);
					}
					break;
				case ActionType.Add:
					for (int i = 0; i < allTarget.Length; i++)
					{
						TargetObjectsManager.singleton.AddTarget(allTarget[i]);
					}
					break;
				case ActionType.Remove:
					for (int i = 0; i < allTarget.Length; i++)
					{
						TargetObjectsManager.singleton.RemoveTarget(allTarget[i]);
					}
					break;
				default:
					break;
			}
			Finish();
		}
	}
}
