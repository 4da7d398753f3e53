/*
 * Writes float or bool values onto controller components by reflection and records each member's
 * previous value on the Custom2DController. The target comes from the FSM owner setting, and the
 * inherited UpdateCache must succeed before anything is written. For every configured entry, the
 * named type is resolved and its component is fetched from the object or its parents. A public
 * property of the entry's name is set, or a public field if no such property exists. Afterwards,
 * if the object or a parent holds a player or controlled controller, a RefreshPlayerList message
 * is sent.
 */
using System;
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Edit values of a controller
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Edit properties of a controller.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class EditControllerProperties : ControllerProperties
	{
		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		protected override void ProcessProperties()
		{
			GameObject targetObject = base.Fsm.GetOwnerDefaultTarget (this.targetObject);
            
            // When the inherited UpdateCache returns false, the action writes nothing and sends no
            // refresh message.
            if (!UpdateCache(targetObject))
            {
                return;
            }

			foreach(var property in properties)
			{
				Type globalType = ReflectionUtils.GetGlobalType(property.type);

				// GetComponentInParent checks the object itself first and then its ancestors.
				// Entries whose type has no such component are skipped, and the rest of the list
				// is still applied.
				Component targetComponent = targetObject.GetComponentInParent(globalType);
				if(targetComponent == null){
					continue;
				}
					
				// controllers components
				object oldValueCache = null;

				// A property wins over a field of the same name. If neither exists, the entry is
				// ignored and oldValueCache stays null, so no initial value is recorded for it.
				System.Reflection.PropertyInfo pinfo = globalType.GetProperty (property.name);
				if (pinfo == null) {
					FieldInfo finfo = globalType.GetField(property.name);
					if(finfo != null)
					{
						oldValueCache = finfo.GetValue(targetComponent);
						if(property.isFloat) finfo.SetValue(targetComponent, property.floatValue);
						else finfo.SetValue(targetComponent, property.boolValue);
					}
				}
				else {
					oldValueCache = pinfo.GetValue (targetComponent, null);
					if(property.isFloat) pinfo.SetValue(targetComponent, property.floatValue, null);
					else pinfo.SetValue(targetComponent, property.boolValue, null);
				}

				// initial values setter
				if (oldValueCache != null && targetComponent is Custom2DController)
				{
					(targetComponent as Custom2DController).AddControllerInitialModifiedPropertyValue
						(property.name, property.isFloat ? typeof(float) : typeof(bool), oldValueCache);
				}
			}

			// The refresh check runs after the loop even when every entry was skipped.
			Custom2DController controller = targetObject.GetComponentInParent<Custom2DController>();
            if(null != controller)
            {
                if(controller.isPlayer || controller.isControlled) {
                    EventManager.SendMessage(controller, CustomMessage.RefreshPlayerList);
                }
            }
		}
		#endregion
	}
}
