/*
 * Base for actions that apply an editable list of property entries to a component; subclasses
 * supply ProcessProperties, which runs on entering the state and, when everyFrame is set, on every
 * update.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    public abstract class ListProperties<T> : ComponentAction<T> where T : UnityEngine.Component
    {

        [Serializable]
        public class PropertyInfo
        {
            public string name;
            public string type;
            public bool isFloat;
            public float floatValue;
            public bool boolValue;
        }

        [RequiredField]
        public FsmOwnerDefault targetObject;

        public PropertyInfo[] properties = new PropertyInfo[0];

        public bool everyFrame;

        protected abstract void ProcessProperties();

        public override void OnEnter()
        {
            ProcessProperties();

            // Without everyFrame the action finishes after a single pass.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            ProcessProperties();
        }
    }
}
