// Stand-in for PlayMaker's FsmVar and FsmVariables (HutongGames.PlayMaker; the real library can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// A value of a type chosen at edit time: either its own typed value fields or a named FSM variable
    /// (NamedVar) that it reads and writes.
    /// </summary>
    [Serializable]
    public partial class FsmVar
    {
        public string variableName = string.Empty;
        public bool useVariable;
        public float floatValue;
        public int intValue;
        public bool boolValue;
        public string stringValue = string.Empty;
        public Vector2 vector2Value;
        public Vector3 vector3Value;
        public Color colorValue;
        public Rect rectValue;
        public Quaternion quaternionValue = Quaternion.identity;
        public UnityEngine.Object objectReference;
        public object[] arrayValue;
        public Enum enumValue;

        private VariableType type = VariableType.Unknown;
        private Type objectType;
        private NamedVariable namedVar;

        public FsmVar()
        {
        }

        /// <summary>A value of the given system type (float, int, bool, string, Vector2/3, Color, GameObject, an Object or enum type...).</summary>
        public FsmVar(Type systemType)
        {
            SetTypeFromSystemType(systemType);
        }

        public FsmVar(FsmVar source)
        {
            if (source == null)
            {
                return;
            }
            variableName = source.variableName;
            useVariable = source.useVariable;
            floatValue = source.floatValue;
            intValue = source.intValue;
            boolValue = source.boolValue;
            stringValue = source.stringValue;
            vector2Value = source.vector2Value;
            vector3Value = source.vector3Value;
            colorValue = source.colorValue;
            rectValue = source.rectValue;
            quaternionValue = source.quaternionValue;
            objectReference = source.objectReference;
            arrayValue = source.arrayValue;
            enumValue = source.enumValue;
            type = source.type;
            objectType = source.objectType;
            namedVar = source.namedVar;
        }

        public NamedVariable NamedVar
        {
            get { return namedVar; }
            set
            {
                namedVar = value;
                if (value != null)
                {
                    type = value.VariableType;
                    variableName = value.Name;
                    useVariable = true;
                    if (value.ObjectType != null)
                    {
                        objectType = value.ObjectType;
                    }
                }
            }
        }

        /// <summary>The variable class of the bound variable (e.g. typeof(FsmGameObject)), or null.</summary>
        public Type NamedVarType
        {
            get { return namedVar == null ? null : namedVar.GetType(); }
        }

        public bool IsNone
        {
            get { return useVariable && (namedVar == null || namedVar.IsNone); }
        }

        public GameObject gameObjectValue
        {
            get { return GetValue() as GameObject; }
            set { SetValue(value); }
        }

        public object GetValue()
        {
            if (namedVar != null)
            {
                return namedVar.RawValue;
            }
            switch (type)
            {
                case VariableType.Float: return floatValue;
                case VariableType.Int: return intValue;
                case VariableType.Bool: return boolValue;
                case VariableType.String: return stringValue;
                case VariableType.Vector2: return vector2Value;
                case VariableType.Vector3: return vector3Value;
                case VariableType.Color: return colorValue;
                case VariableType.Rect: return rectValue;
                case VariableType.Quaternion: return quaternionValue;
                case VariableType.Array: return arrayValue;
                case VariableType.Enum: return enumValue;
                case VariableType.GameObject:
                case VariableType.Material:
                case VariableType.Texture:
                case VariableType.Object:
                    return objectReference;
                default: return null;
            }
        }

        public void SetValue(object value)
        {
            if (namedVar != null)
            {
                namedVar.RawValue = value;
                return;
            }
            switch (type)
            {
                case VariableType.Float: floatValue = value == null ? 0f : Convert.ToSingle(value); break;
                case VariableType.Int: intValue = value == null ? 0 : Convert.ToInt32(value); break;
                case VariableType.Bool: boolValue = value != null && Convert.ToBoolean(value); break;
                case VariableType.String: stringValue = value == null ? null : value.ToString(); break;
                case VariableType.Vector2: vector2Value = value == null ? default(Vector2) : (Vector2)value; break;
                case VariableType.Vector3: vector3Value = value == null ? default(Vector3) : (Vector3)value; break;
                case VariableType.Color: colorValue = value == null ? default(Color) : (Color)value; break;
                case VariableType.Rect: rectValue = value == null ? default(Rect) : (Rect)value; break;
                case VariableType.Quaternion: quaternionValue = value == null ? Quaternion.identity : (Quaternion)value; break;
                case VariableType.Array: arrayValue = value as object[]; break;
                case VariableType.Enum: enumValue = value as Enum; break;
                case VariableType.Unknown:
                    SetTypeFromValue(value);
                    if (type != VariableType.Unknown)
                    {
                        SetValue(value);
                    }
                    break;
                default: objectReference = value as UnityEngine.Object; break;
            }
        }

        public override string ToString()
        {
            object value = GetValue();
            return value == null ? "None" : value.ToString();
        }

        private void SetTypeFromValue(object value)
        {
            if (value != null)
            {
                SetTypeFromSystemType(value.GetType());
            }
        }

        private void SetTypeFromSystemType(Type systemType)
        {
            objectType = systemType;
            if (systemType == null) type = VariableType.Unknown;
            else if (systemType == typeof(float)) type = VariableType.Float;
            else if (systemType == typeof(int)) type = VariableType.Int;
            else if (systemType == typeof(bool)) type = VariableType.Bool;
            else if (systemType == typeof(string)) type = VariableType.String;
            else if (systemType == typeof(Vector2)) type = VariableType.Vector2;
            else if (systemType == typeof(Vector3)) type = VariableType.Vector3;
            else if (systemType == typeof(Color)) type = VariableType.Color;
            else if (systemType == typeof(Rect)) type = VariableType.Rect;
            else if (systemType == typeof(Quaternion)) type = VariableType.Quaternion;
            else if (systemType == typeof(GameObject)) type = VariableType.GameObject;
            else if (systemType == typeof(Material)) type = VariableType.Material;
            else if (typeof(Texture).IsAssignableFrom(systemType)) type = VariableType.Texture;
            else if (systemType.IsEnum) type = VariableType.Enum;
            else if (systemType.IsArray) type = VariableType.Array;
            else if (typeof(UnityEngine.Object).IsAssignableFrom(systemType)) type = VariableType.Object;
            else type = VariableType.Unknown;
        }
    }

    /// <summary>
    /// The variables of an FSM (or the globals). Lookup is by name; GetFsmX answers a new unnamed
    /// variable when the name is absent, FindFsmX answers null.
    /// </summary>
    [Serializable]
    public partial class FsmVariables
    {
        private readonly List<NamedVariable> variables = new List<NamedVariable>();

        public static FsmVariables GlobalVariables
        {
            get { return PlayMakerGlobals.Instance.Variables; }
        }

        public FsmVariables()
        {
        }

        /// <summary>A deep copy: every variable of source is cloned.</summary>
        public FsmVariables(FsmVariables source)
        {
            if (source != null)
            {
                foreach (NamedVariable variable in source.variables)
                {
                    variables.Add(variable.Clone());
                }
            }
        }

        public NamedVariable[] GetAllNamedVariables()
        {
            return variables.ToArray();
        }

        /// <summary>Adds a variable (replacing one of the same name and class); answers it.</summary>
        public T Add<T>(T variable) where T : NamedVariable
        {
            variable.UseVariable = true;
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].Name == variable.Name && variables[i].GetType() == variable.GetType())
                {
                    variables[i] = variable;
                    return variable;
                }
            }
            variables.Add(variable);
            return variable;
        }

        /// <summary>Copies the values of source's variables into this set's variables of the same name and type.</summary>
        public void ApplyVariableValues(FsmVariables source)
        {
            if (source == null)
            {
                return;
            }
            foreach (NamedVariable from in source.variables)
            {
                NamedVariable to = Find<NamedVariable>(from.Name, from.GetType());
                if (to != null && !ReferenceEquals(to, from))
                {
                    to.RawValue = from is FsmArray ? ((object[])from.RawValue).Clone() : from.RawValue;
                }
            }
        }

        private T Find<T>(string name, Type exactType) where T : NamedVariable
        {
            foreach (NamedVariable variable in variables)
            {
                if (variable.Name == name && variable.GetType() == exactType)
                {
                    return (T)variable;
                }
            }
            return null;
        }

        private T Find<T>(string name) where T : NamedVariable
        {
            return Find<T>(name, typeof(T));
        }

        private T GetOrNew<T>(string name) where T : NamedVariable, new()
        {
            T found = Find<T>(name);
            if (found != null)
            {
                return found;
            }
            T created = new T();
            created.Name = name;
            return created;
        }

        public FsmFloat GetFsmFloat(string name) { return GetOrNew<FsmFloat>(name); }
        public FsmBool GetFsmBool(string name) { return GetOrNew<FsmBool>(name); }
        public FsmGameObject GetFsmGameObject(string name) { return GetOrNew<FsmGameObject>(name); }
        public FsmArray GetFsmArray(string name) { return GetOrNew<FsmArray>(name); }

    }
}
