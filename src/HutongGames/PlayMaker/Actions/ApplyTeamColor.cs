/*
 * Tints a list of objects with the team colour of the player in target. Every input must pass
 * IsSafe, or the action logs and finishes. Otherwise the colour comes from PvPBehavior, using the
 * PlayerControllerCustom's playerIdInputs, and is applied to each listed object with the three
 * boolean options. It finishes on entry in every path.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        /// <summary>
	/// Change Color of renderer depending on Team of linked player
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Change Color of renderer depending on Team of linked player")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ApplyTeamColor : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The player, whose team will be used to change color")]
		public FsmGameObject target;
		[ArrayEditor(VariableType.GameObject)]
		[Tooltip("The Objects that hold Renderers you want to change")]
		public FsmArray renderersToChange;
		[Tooltip("If set to true, will get all children recursivly of each object in renderersToChange, then apply color to them")]
		public FsmBool applyOnAllChildrenRecursivly;
		[Tooltip("If set to true, will override alpha")]
		public FsmBool applyAlpha;
		[Tooltip("If set to true, if target is a controller, will apply color on other gameobjects")]
		public FsmBool applyToControllerOtherObjects;
		
		public override void OnEnter()
		{
			if (!target.IsSafe()
				|| !renderersToChange.IsSafe()
			    || !applyOnAllChildrenRecursivly.IsSafe()
			    || !applyAlpha.IsSafe()
			    || !applyToControllerOtherObjects.IsSafe())
			{
				     // This log reads no array entry, so it also works when renderersToChange
				     // is unset or empty.
				     MagicDebug.DebugLog("Missing Link",null);
                     Finish();
                     return;
			}

			// A target without a PlayerControllerCustom colours nothing but still finishes.
			var controller = target.Value.GetComponent<PlayerControllerCustom>();
			if (controller)
			{
				var color = PvPBehavior.singleton.GetInstance().GetTeamColourOfPlayer(controller.playerIdInputs);
				
				// Each array value is cast to GameObject. The same colour, read once above, goes
				// to every entry, and the flags decide child recursion, alpha override and the
				// controller's other objects.
				foreach (GameObject go in renderersToChange.Values)
				{
					// apply alive gfx
					IColorHelper.ApplyColorToGameObject(color,go,applyOnAllChildrenRecursivly.Value,applyAlpha.Value,applyToControllerOtherObjects.Value);
				}
			}

            Finish();
        }
	}
}
