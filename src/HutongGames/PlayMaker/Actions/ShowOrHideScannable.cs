/*
 * Shows or hides the first Scannable found on the target object or its children, then finishes on
 * entry.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Show Or Hide Scannable
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Show Or Hide Scannable")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ShowOrHideScannable : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The target that will activate ghosting")]
		public FsmGameObject target;
		public FsmBool show;
		
		public override void OnEnter()
		{
			// Unset variables end the action with no change.
			if (target.IsNone || show.IsNone)
			{
				Finish();
				return;
			}
			
			if (target.Value)
			{
				// Passing true lets GetComponentInChildren find the Scannable even on inactive
				// children.
				Scannable scannable = target.Value.GetComponentInChildren<Scannable>(true);
				
				if (scannable)
				{
					if (show.Value)
					{
						scannable.Show();
					}
					else
					{
						scannable.Hide();
					}
				}
			}
			
			
			Finish();
		}
	}
}
