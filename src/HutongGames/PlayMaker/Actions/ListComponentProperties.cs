/*
 * Reads or writes named members of a component by reflection, driven from PlayMaker.
 * ListComponentProperties holds the component variable and two parallel arrays: member names and
 * FsmVar values. On entry, and on each update when everyFrame is set, it looks each name up first
 * as a public property and then as a public field. It passes the member it finds to
 * ProcessProperty or ProcessField. SetComponentProperties writes the FsmVar value into the member.
 * GetComponentProperties copies the member's current value back into the FsmVar.
 */
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// set properties of a component for edition.
	/// </summary>    
	[ActionCategory("Magic/General")]
    [Tooltip("Get properties of a component for edition.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetComponentProperties : ListComponentProperties
    {
        protected override void ProcessProperty(object obj, PropertyInfo info, FsmVar propValue)
        {
            object val = propValue.GetValue();
            if (info.PropertyType == typeof (LayerMask))
            {
                // Reflection does not apply LayerMask's implicit conversion from int, so the int
                // stored in the FsmVar is cast here before SetValue.
                val = (LayerMask)propValue.intValue;
            }
            info.SetValue(obj, val, null);
        }

        protected override void ProcessField(object obj, FieldInfo info, FsmVar fieldValue)
        {
            object val = fieldValue.GetValue() ;
            if (info.FieldType == typeof (LayerMask))
            {
                // This is the same LayerMask conversion as for properties, applied to fields.
                val = (LayerMask) fieldValue.intValue;
            }
            info.SetValue(obj, val);
        }
    }

    /// <summary>
    /// gets properties of a component.
    /// </summary>    
    [ActionCategory("Magic/General")]
    [Tooltip("Get properties of a component.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class GetComponentProperties : ListComponentProperties
    {
        protected override void ProcessProperty(object obj, PropertyInfo info, FsmVar propValue)
        {
            propValue.SetValue(info.GetValue(obj, null));
        }

        protected override void ProcessField(object obj, FieldInfo info, FsmVar fieldValue)
        {
            fieldValue.SetValue(info.GetValue(obj));
        }
    }

    public abstract class ListComponentProperties : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmObject component;
		public string[] propertyNames = new string[0];
		public FsmVar[] propertyValues = new FsmVar[0];
        public bool everyFrame;

		/// <summary>
		/// Execut on enter
		/// </summary>
        public override void OnEnter()
        {
            ProcessProperties();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            ProcessProperties();
        }

        private void ProcessProperties()
        {
            if (component.IsNone || component.Value == null)
            {
                return;
            }

            // propertyValues is indexed by the same i, so it must be at least as long as
            // propertyNames. Entries whose value is None are skipped.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                if (propertyValues[i].IsNone)
                {
                    continue;
                }

                Object obj = component.Value;
                // Members are resolved on component.ObjectType, the variable's declared object
                // type, not on the runtime type of the stored value.
                System.Type type = component.ObjectType;
                string name = propertyNames[i];

                // GetProperty and GetField with no binding flags find only public members. A name
                // that matches neither a property nor a field is silently ignored.
                PropertyInfo propInfo = type.GetProperty(name);

                if (propInfo == null)
                {
                    FieldInfo fieldInfo = type.GetField(name);
                    if (fieldInfo != null)
                    {
                        ProcessField(obj, fieldInfo, propertyValues[i]);
                    }
                }
                else
                {
                    ProcessProperty(obj, propInfo, propertyValues[i]);
                }
            }
        }

        protected abstract void ProcessProperty(object obj, PropertyInfo info, FsmVar propValue);

        protected abstract void ProcessField(object obj, FieldInfo info, FsmVar fieldValue);
    }
}
