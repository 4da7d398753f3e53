/*
 * Hands the ControlledObject component on one object to the Custom2DController on another through
 * AttachToController, once on entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions

{
	[ActionCategory("Magic/References")]
	[Tooltip("Attach ControlledObject to a target controller")]
	public class AttachControlledObjectTo: FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(ControlledObject))]
		public FsmGameObject controlledObject;

		[RequiredField]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmGameObject attachTo;


		public AttachControlledObjectTo()
		{
		}
		
		public override void OnEnter()
		{
		
			
			// Every lookup is guarded: if either variable is none, null or lacks its component,
			// nothing is attached, but the action still finishes.
			if (!controlledObject.IsNone && controlledObject.Value != null) {
				
				
				ControlledObject control = controlledObject.Value.GetComponent<ControlledObject> ();
				
				if (control) {
					
					if (!attachTo.IsNone && attachTo.Value != null) {
						
						Custom2DController controller = attachTo.Value.GetComponent<Custom2DController>();
						
						if (controller) {
							
							// The ControlledObject side performs the attachment; this action only
							// resolves both components.
							control.AttachToController (controller);
						} 
					}
				}
			}
			
			Finish ();	
			
			
		}
		
		
	}
}
