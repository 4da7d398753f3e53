/*
 * Holds two FSM actions that write float or bool values by reflection onto the EnemyFight or
 * PlayerFight component of the target or one of its parents. Each records the member's previous
 * value through that component's Controller2D with AddFightInitialModifiedPropertyValue. Both
 * follow the same path: they resolve the owner target, require the inherited UpdateCache to
 * succeed, and locate the component once. Then, for each configured entry, they set a public
 * property of that name, or a public field if there is no such property. Here the component type
 * is fixed by the generic argument, not read from each entry.
 */
using System;
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Edit values of the enemy fight component
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Edit properties of the EnemyFight component of a gameObject")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class EditEnemyFightProperties : ListProperties<EnemyFight>
	{
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		protected override void ProcessProperties()
		{
            // If UpdateCache returns false, nothing is written.
            GameObject targetObject = base.Fsm.GetOwnerDefaultTarget(base.targetObject);
            
            if (!UpdateCache(targetObject))
            {
                return;
            }

			Type globalType = typeof(EnemyFight);

			// The component is looked up once before the loop. If neither the object nor an
			// ancestor has an EnemyFight, the whole list is skipped.
			Component targetComponent = targetObject.GetComponentInParent(globalType);
			if (targetComponent == null)
			{
				return;
			}
			foreach (PropertyInfo property in properties)
			{
				// enemy fight comp 
				object oldValueCache = null;
				// A property takes precedence over a field of the same name. If neither exists,
				// oldValueCache stays null, so the entry is neither written nor recorded.
				System.Reflection.PropertyInfo p_info = globalType.GetProperty(property.name);
				if (p_info == null) {
					FieldInfo finfo = globalType.GetField (property.name);
					if (finfo != null) {
						// The old value is read before the write, so the recorded value is the one
						// from before this action's change.
						oldValueCache = finfo.GetValue (targetComponent);
						if(property.isFloat) finfo.SetValue (targetComponent, property.floatValue);
                        else finfo.SetValue (targetComponent, property.boolValue);
                    }
				} else {
					oldValueCache = p_info.GetValue (targetComponent, null);
					if(property.isFloat) p_info.SetValue(targetComponent, property.floatValue, null);
                    else p_info.SetValue(targetComponent, property.boolValue, null);
                }

				// initial values setter
				if (oldValueCache != null && targetComponent is EnemyFight)
				{
					(targetComponent as EnemyFight).Controller2D.AddFightInitialModifiedPropertyValue
						(property.name, property.isFloat ? typeof(float) : typeof(bool), oldValueCache);
				}
			}
		}
	}

    
	/// <summary>
	/// Edit values of the player fight component
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Edit properties of the EnemyFight component of a gameObject")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class EditPlayerFightProperties : ListProperties<PlayerFight>
	{
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		protected override void ProcessProperties()
		{
            // If UpdateCache returns false, nothing is written.
            GameObject targetObject = base.Fsm.GetOwnerDefaultTarget(base.targetObject);
            
            if (!UpdateCache(targetObject))
            {
                return;
            }

			Type globalType = typeof(PlayerFight);

			// The lookup searches the object and then its parents once. When no PlayerFight is
			// found, no entry is applied.
			Component targetComponent = targetObject.GetComponentInParent(globalType);
			if (targetComponent == null)
			{
				return;
			}
			foreach (PropertyInfo property in properties)
			{
				// player fight comp 
				object oldValueCache = null;
				// Same lookup order as the enemy version: property first, then field, and nothing
				// happens when both are missing.
				System.Reflection.PropertyInfo p_info = globalType.GetProperty(property.name);
				if (p_info == null) {
					FieldInfo finfo = globalType.GetField (property.name);
					if (finfo != null) {
						// Reading before writing keeps the pre-edit value for the Controller2D
						// record.
						oldValueCache = finfo.GetValue (targetComponent);
						if(property.isFloat) finfo.SetValue (targetComponent, property.floatValue);
                        else finfo.SetValue (targetComponent, property.boolValue);
                    }
				} else {
					oldValueCache = p_info.GetValue (targetComponent, null);
					if(property.isFloat) p_info.SetValue(targetComponent, property.floatValue, null);
                    else p_info.SetValue(targetComponent, property.boolValue, null);
                }

				// initial values setter
				if (oldValueCache != null && targetComponent is PlayerFight)
				{
					(targetComponent as PlayerFight).Controller2D.AddFightInitialModifiedPropertyValue
						(property.name, property.isFloat ? typeof(float) : typeof(bool), oldValueCache);
				}
			}
		}
	}
}
