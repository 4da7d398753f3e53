// Stand-in for PlayMaker's FSM variable types (HutongGames.PlayMaker; the real library can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum VariableType
    {
        Unknown = -1,
        Float = 0,
        Int = 1,
        Bool = 2,
        GameObject = 3,
        String = 4,
        Vector2 = 5,
        Vector3 = 6,
        Color = 7,
        Rect = 8,
        Material = 9,
        Texture = 10,
        Quaternion = 11,
        Object = 12,
        Array = 13,
        Enum = 14
    }

    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    /// <summary>
    /// Base of every FSM variable: a value that an action field may hold itself or share with the FSM's
    /// variables (the same instance sits in FsmVariables and in the action's field).
    /// </summary>
    [Serializable]
    public abstract partial class NamedVariable
    {
        [SerializeField]
        private string name = string.Empty;
        [SerializeField]
        private bool useVariable;

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public bool UseVariable
        {
            get { return useVariable; }
            set { useVariable = value; }
        }

        /// <summary>True when the field is set to "None": it refers to a variable but names none.</summary>
        public bool IsNone
        {
            get { return useVariable && string.IsNullOrEmpty(name); }
        }

        public string Tooltip { get; set; }

        public abstract VariableType VariableType { get; }

        public virtual Type ObjectType
        {
            get { return null; }
            set { }
        }

        public abstract object RawValue { get; set; }

        public abstract NamedVariable Clone();

        protected NamedVariable()
        {
        }

        protected NamedVariable(string name)
        {
            Name = name;
            useVariable = !string.IsNullOrEmpty(name);
        }

        protected NamedVariable(NamedVariable source)
        {
            if (source != null)
            {
                name = source.name;
                useVariable = source.useVariable;
                Tooltip = source.Tooltip;
            }
        }

        public override string ToString()
        {
            object value = RawValue;
            return value == null ? "None" : value.ToString();
        }
    }

    [Serializable]
    public partial class FsmFloat : NamedVariable
    {
        [SerializeField]
        private float value;

        public float Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Float; } }
        public override object RawValue { get { return value; } set { this.value = Convert.ToSingle(value); } }

        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }
        public FsmFloat(FsmFloat source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmFloat(this); }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    [Serializable]
    public partial class FsmInt : NamedVariable
    {
        [SerializeField]
        private int value;

        public int Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Int; } }
        public override object RawValue { get { return value; } set { this.value = Convert.ToInt32(value); } }

        public FsmInt() { }
        public FsmInt(string name) : base(name) { }
        public FsmInt(FsmInt source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmInt(this); }
    }

    [Serializable]
    public partial class FsmBool : NamedVariable
    {
        [SerializeField]
        private bool value;

        public bool Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Bool; } }
        public override object RawValue { get { return value; } set { this.value = Convert.ToBoolean(value); } }

        public FsmBool() { }
        public FsmBool(string name) : base(name) { }
        public FsmBool(FsmBool source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmBool(this); }
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    [Serializable]
    public partial class FsmString : NamedVariable
    {
        [SerializeField]
        private string value = string.Empty;

        public string Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.String; } }
        public override object RawValue { get { return value; } set { this.value = value == null ? null : value.ToString(); } }

        public FsmString() { }
        public FsmString(string name) : base(name) { }
        public FsmString(FsmString source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmString(this); }
    }

    [Serializable]
    public partial class FsmVector2 : NamedVariable
    {
        [SerializeField]
        private Vector2 value;

        public Vector2 Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Vector2; } }
        public override object RawValue { get { return value; } set { this.value = value == null ? default(Vector2) : (Vector2)value; } }

        public FsmVector2() { }
        public FsmVector2(FsmVector2 source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmVector2(this); }
    }

    [Serializable]
    public partial class FsmVector3 : NamedVariable
    {
        [SerializeField]
        private Vector3 value;

        public Vector3 Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Vector3; } }
        public override object RawValue { get { return value; } set { this.value = value == null ? default(Vector3) : (Vector3)value; } }

        public FsmVector3() { }
        public FsmVector3(FsmVector3 source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmVector3(this); }
    }

    [Serializable]
    public partial class FsmColor : NamedVariable
    {
        [SerializeField]
        private Color value = Color.black;

        public Color Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Color; } }
        public override object RawValue { get { return value; } set { this.value = value == null ? Color.black : (Color)value; } }

        public FsmColor() { }
        public FsmColor(FsmColor source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmColor(this); }
    }

    [Serializable]
    public partial class FsmGameObject : NamedVariable
    {
        [SerializeField]
        private GameObject value;

        public GameObject Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.GameObject; } }
        public override Type ObjectType { get { return typeof(GameObject); } set { } }
        public override object RawValue { get { return value; } set { this.value = value as GameObject; } }

        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }
        public FsmGameObject(FsmGameObject source) : base(source) { if (source != null) value = source.value; }
        public override NamedVariable Clone() { return new FsmGameObject(this); }
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }

        public override string ToString()
        {
            return value == null ? "None" : value.name;
        }
    }

    [Serializable]
    public partial class FsmObject : NamedVariable
    {
        [SerializeField]
        private UnityEngine.Object value;
        private Type objectType = typeof(UnityEngine.Object);

        public UnityEngine.Object Value { get { return value; } set { this.value = value; } }
        public override VariableType VariableType { get { return VariableType.Object; } }
        public override Type ObjectType { get { return objectType; } set { objectType = value ?? typeof(UnityEngine.Object); } }
        public override object RawValue { get { return value; } set { this.value = value as UnityEngine.Object; } }

        public FsmObject() { }
        public FsmObject(FsmObject source) : base(source) { if (source != null) { value = source.value; objectType = source.objectType; } }
        public override NamedVariable Clone() { return new FsmObject(this); }
    }

    [Serializable]
    public partial class FsmMaterial : FsmObject
    {
        public new Material Value { get { return base.Value as Material; } set { base.Value = value; } }
        public override VariableType VariableType { get { return VariableType.Material; } }

        public FsmMaterial() { ObjectType = typeof(Material); }
        public FsmMaterial(FsmObject source) : base(source) { }
        public override NamedVariable Clone() { return new FsmMaterial(this); }
        public static implicit operator FsmMaterial(Material value) { return new FsmMaterial { Value = value }; }
    }

    /// <summary>An enum value; the implicit conversion takes any enum value and keeps its type.</summary>
    [Serializable]
    public partial class FsmEnum : NamedVariable
    {
        /// <summary>
        /// This field is not serialized in this stub, and enumType is not rebuilt from anything
        /// else. So after Unity loads or copies the object, EnumType is null and Value gives null
        /// until a type is set again. Only intValue survives. Real PlayMaker also keeps the enum's
        /// type name in a serialized field and restores the type from it.
        /// </summary>
        private Type enumType;
        [SerializeField]
        private int intValue;

        public Type EnumType
        {
            get { return enumType; }
            set
            {
                enumType = value;
            }
        }

        public Enum Value
        {
            get
            {
                if (enumType == null || !enumType.IsEnum)
                {
                    return null;
                }
                return (Enum)Enum.ToObject(enumType, intValue);
            }
            set
            {
                if (value == null)
                {
                    intValue = 0;
                    return;
                }
                enumType = value.GetType();
                intValue = Convert.ToInt32(value);
            }
        }

        public override VariableType VariableType { get { return VariableType.Enum; } }
        public override Type ObjectType { get { return enumType; } set { enumType = value; } }
        public override object RawValue
        {
            get { return Value; }
            set
            {
                if (value is Enum)
                {
                    Value = (Enum)value;
                }
                else if (value != null)
                {
                    intValue = Convert.ToInt32(value);
                }
            }
        }

        public FsmEnum() { }
        public FsmEnum(FsmEnum source) : base(source) { if (source != null) { enumType = source.enumType; intValue = source.intValue; } }
        public override NamedVariable Clone() { return new FsmEnum(this); }
        public static implicit operator FsmEnum(Enum value) { return new FsmEnum { Value = value }; }
    }

    /// <summary>An array variable of one element type (Values holds the elements).</summary>
    [Serializable]
    public partial class FsmArray : NamedVariable
    {
        /// <summary>
        /// None of these three fields is serialized in this stub. Unity does not save or copy an
        /// object[] field either, so the elements and element type are gone after loading or
        /// instantiating. Real PlayMaker's FsmArray saves its element type and keeps the elements
        /// in serialized arrays of one per value type.
        /// </summary>
        private object[] values = new object[0];
        private VariableType elementType = VariableType.Unknown;
        private Type objectType;

        public object[] Values
        {
            get { return values; }
            set { values = value ?? new object[0]; }
        }

        public int Length { get { return values.Length; } }

        public override VariableType VariableType { get { return VariableType.Array; } }
        public override Type ObjectType { get { return objectType; } set { objectType = value; } }
        public override object RawValue { get { return values; } set { Values = value as object[]; } }

        public FsmArray() { }
        public FsmArray(string name) : base(name) { }
        public FsmArray(FsmArray source) : base(source)
        {
            if (source != null)
            {
                values = (object[])source.values.Clone();
                elementType = source.elementType;
                objectType = source.objectType;
            }
        }

        public override NamedVariable Clone() { return new FsmArray(this); }

        public override string ToString()
        {
            return "Array[" + values.Length + "]";
        }
    }

    [Serializable]
    public partial class FsmAnimationCurve
    {
        public AnimationCurve curve = new AnimationCurve();
    }

    /// <summary>The target of an action: the FSM's owner, or the game object held by GameObject.</summary>
    [Serializable]
    public partial class FsmOwnerDefault
    {
        [SerializeField]
        private OwnerDefaultOption ownerOption;
        [SerializeField]
        private FsmGameObject gameObject = new FsmGameObject();

        public OwnerDefaultOption OwnerOption { get { return ownerOption; } set { ownerOption = value; } }

        public FsmGameObject GameObject { get { return gameObject; } set { gameObject = value; } }

        public FsmOwnerDefault() { }

        public FsmOwnerDefault(FsmOwnerDefault source)
        {
            if (source != null)
            {
                ownerOption = source.ownerOption;
                gameObject = source.gameObject;
            }
        }

        /// <summary>A target that names a given game object (OwnerOption SpecifyGameObject).</summary>
        public FsmOwnerDefault(GameObject target)
        {
            ownerOption = OwnerDefaultOption.SpecifyGameObject;
            gameObject = new FsmGameObject { Value = target };
        }
    }

    /// <summary>
    /// An event sent to an FSM; transitions are keyed by its name. Events with the same name are one event.
    /// </summary>
    [Serializable]
    public partial class FsmEvent : IComparable
    {
        private static readonly Dictionary<string, FsmEvent> eventsByName = new Dictionary<string, FsmEvent>();

        [SerializeField]
        private string name;

        public string Name { get { return name; } set { name = value; } }

        public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

        public FsmEvent(string name)
        {
            this.name = name;
            if (name != null && !eventsByName.ContainsKey(name))
            {
                eventsByName[name] = this;
            }
        }

        public static FsmEvent GetFsmEvent(string eventName)
        {
            if (eventName == null)
            {
                return null;
            }
            FsmEvent fsmEvent;
            if (!eventsByName.TryGetValue(eventName, out fsmEvent))
            {
                fsmEvent = new FsmEvent(eventName);
            }
            return fsmEvent;
        }

        public int CompareTo(object obj)
        {
            FsmEvent other = obj as FsmEvent;
            return other == null ? 1 : string.CompareOrdinal(name, other.name);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
