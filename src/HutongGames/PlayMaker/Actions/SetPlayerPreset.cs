/*
 * Applies or clears a player properties preset on the PlayerControllerCustom of the target object.
 * It finishes on entry even when the object or controller is missing.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Change or reset player preset
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Change or reset player preset")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetPlayerPreset : FsmStateAction
	{
		public enum ActionType
		{
			set,reset
		}

		public FsmOwnerDefault target;

		public ActionType actionType;

		public PlayerPropertiesPreset preset;
		
		public override void OnEnter()
		{
			var  gObj = Fsm.GetOwnerDefaultTarget (target);
			if (gObj) 
			{
				var controller = gObj.GetComponent<PlayerControllerCustom>();
				if (controller) 
				{
					switch (actionType) 
					{
						case ActionType.set:
							// Set always calls ResetPreset first, so it equals reset followed by
							// ProcessPreset with the new preset's playerModifiers.
							controller.ResetPreset();
							controller.ProcessPreset(preset.playerModifiers,true);
						break;
						case ActionType.reset:
							controller.ResetPreset();
						break;
						default:
						break;
					}
				}
			}
			
			Finish();
		}
	}
}
