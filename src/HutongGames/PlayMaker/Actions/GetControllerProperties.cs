/*
 * Reads float or bool members from a Custom2DController by reflection into FSM variables. After
 * the owner target is resolved and the inherited UpdateCache succeeds, each entry of properties is
 * paired by index with propertyValues and read through a property or a field of that name.
 */
using System.Reflection;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get properties of a controller.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Get properties of a controller.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetControllerProperties : ControllerProperties
	{
		#region public members
		/// <summary>
		/// Parallel to properties: slot i receives the value named by properties[i], so it needs at
		/// least as many slots.
		/// </summary>
		public FsmVar[] propertyValues = new FsmVar[0];
		#endregion

		#region Actions code
		/// <summary>
		/// The global method that processes the action values in a generic way
		/// </summary>
		protected override void ProcessProperties()
		{
			UnityEngine.GameObject targetObject = base.Fsm.GetOwnerDefaultTarget (this.targetObject);
            
            if (!UpdateCache(targetObject))
            {
                return;
            }
            
            // Only the object itself is searched, not its parents.
            Custom2DController controller = targetObject.GetComponent<Custom2DController>();
            if (controller == null)
            {
                return;
            }
 
			for(int i = 0; i < properties.Length; i++)
			{
				GetValue(controller, properties[i], propertyValues[i]);
			}
		}

		private void GetValue(Custom2DController controller, PropertyInfo property, FsmVar propValue)
		{
			// The entry's type name is resolved first, and a property is preferred over a field.
			// When neither exists, the variable keeps its value.
			System.Type myType = ReflectionUtils.GetGlobalType(property.type);
			System.Reflection.PropertyInfo pinfo = myType.GetProperty (property.name);
			object val = null;
			if (pinfo == null) {
				FieldInfo finfo = myType.GetField(property.name);
				if(finfo != null)
				{
					val = finfo.GetValue(controller);
				} else { return; }
			}
			else {
				val = pinfo.GetValue (controller, null);
			}

			// The cast unboxes, so the member must actually hold a float or a bool matching
			// isFloat; any other type throws InvalidCastException.
			if (property.isFloat) propValue.SetValue((float)val);
			else propValue.SetValue((bool)val);
		}
		#endregion
	}
}
