/*
 * MagicVar stores one value of a fixed set of types (int, float, bool, Vector2, Vector3, enum,
 * Color, AnimationCurve, string) in typed fields. It also keeps an assembly-qualified type name
 * that sits alongside a cached Type rebuilt from that name when missing. Modifiers pairs a target
 * type, held the same way, with arrays of property names and MagicVar values. The copy
 * constructors build new arrays and new MagicVars element by element.
 */
using System;
using UnityEngine;

[Serializable]
public class MagicVar
{
	public MagicVar()
	{
		this.realType = null;
	}

	public MagicVar(Type type)
	{
		this.typeName = type.AssemblyQualifiedName;
		this.realType = type;
		if (type.IsEnum)
		{
			// Creating an instance of an enum type yields its zero value, boxed.
			this.enumValue = (Enum)Activator.CreateInstance(type);
		}
	}

	public MagicVar(MagicVar source)
	{
		this.typeName = source.typeName;
		this.realType = source.realType;
		this.intValue = source.intValue;
		this.floatValue = source.floatValue;
		this.boolValue = source.boolValue;
		this.vector2Value = source.vector2Value;
		this.vector3Value = source.vector3Value;
		this.enumValue = source.enumValue;
		this.colorValue = source.colorValue;
		// AnimationCurve is a reference type, so the copy shares the same curve object with the
		// source.
		this.animCurveValue = source.animCurveValue;
		this.stringValue = source.stringValue;
	}

	public Type RealType
	{
		get
		{
			if (this.realType == null)
			{
				this.realType = Type.GetType(this.typeName);
			}
			return this.realType;
		}
	}

	public bool IsNone
	{
		get
		{
			// This reads the cached field rather than RealType. A MagicVar from the parameterless
			// constructor that was never set has a null typeName, so it reports false here.
			return this.realType == null && this.typeName == string.Empty;
		}
	}

	public void SetValue(object value)
	{
		// A null value changes nothing; the previous type and value stay.
		if (value == null)
		{
			return;
		}
		if (value.GetType() == typeof(int))
		{
			this.realType = typeof(int);
			this.intValue = (int)value;
		}
		else if (value.GetType() == typeof(float))
		{
			this.realType = typeof(float);
			this.floatValue = (float)value;
		}
		else if (value.GetType() == typeof(bool))
		{
			this.realType = typeof(bool);
			this.boolValue = (bool)value;
		}
		else if (value.GetType() == typeof(Vector2))
		{
			this.realType = typeof(Vector2);
			this.vector2Value = (Vector2)value;
		}
		else if (value.GetType() == typeof(Vector3))
		{
			this.realType = typeof(Vector3);
			this.vector3Value = (Vector3)value;
		}
		else if (value.GetType().IsEnum)
		{
			this.realType = value.GetType();
			this.enumValue = (Enum)value;
		}
		else if (value.GetType() == typeof(Color))
		{
			this.realType = typeof(Color);
			this.colorValue = (Color)value;
		}
		else if (value.GetType() == typeof(AnimationCurve))
		{
			this.realType = typeof(AnimationCurve);
			this.animCurveValue = (AnimationCurve)value;
		}
		else if (value.GetType() == typeof(string))
		{
			this.realType = typeof(string);
			this.stringValue = (string)value;
		}
		else
		{
			// For an unsupported type, the type is cleared so GetValue returns null, while the
			// typed fields keep their old values.
			this.typeName = string.Empty;
			this.realType = null;
		}
		if (this.realType != null)
		{
			// typeName is kept in step with the cached type after every supported assignment.
			this.typeName = this.realType.AssemblyQualifiedName;
		}
	}

	public object GetValue()
	{
		if (this.realType == null)
		{
			this.realType = Type.GetType(this.typeName);
		}
		if (this.realType == null)
		{
			return null;
		}
		if (this.realType == typeof(int))
		{
			return this.intValue;
		}
		if (this.realType == typeof(float))
		{
			return this.floatValue;
		}
		if (this.realType == typeof(bool))
		{
			return this.boolValue;
		}
		if (this.realType == typeof(Vector2))
		{
			return this.vector2Value;
		}
		if (this.realType == typeof(Vector3))
		{
			return this.vector3Value;
		}
		// The typeof(Enum) test also covers a type name that resolves to System.Enum itself.
		if (this.realType == typeof(Enum) || this.realType.IsEnum)
		{
			return this.enumValue;
		}
		if (this.realType == typeof(Color))
		{
			return this.colorValue;
		}
		if (this.realType == typeof(AnimationCurve))
		{
			return this.animCurveValue;
		}
		if (this.realType == typeof(string))
		{
			return this.stringValue;
		}
		return null;
	}

	public string typeName;

	private Type realType;

	public int intValue;

	public float floatValue;

	public bool boolValue;

	public Vector2 vector2Value;

	public Vector3 vector3Value;

	public Enum enumValue;

	public Color colorValue;

	public AnimationCurve animCurveValue = new AnimationCurve();

	public string stringValue = string.Empty;
}

[Serializable]
public class Modifiers
{
	public Modifiers()
	{
	}

	public Modifiers(Type myType)
	{
		this.typeName = myType.AssemblyQualifiedName;
		this.type = myType;
	}

	public Modifiers(Modifiers mod)
	{
		// Going through RealType first caches mod.type from its name, so the next line copies a
		// resolved type. If the name cannot be resolved, this line throws NullReferenceException.
		this.typeName = mod.RealType.AssemblyQualifiedName;
		this.type = mod.type;
		// The two arrays are copied separately, and their lengths are not checked against each
		// other.
		this.propertyNames = new string[mod.propertyNames.Length];
		for (int i = 0; i < mod.propertyNames.Length; i++)
		{
			this.propertyNames[i] = mod.propertyNames[i];
		}
		this.propertyVarValues = new MagicVar[mod.propertyVarValues.Length];
		for (int j = 0; j < mod.propertyVarValues.Length; j++)
		{
			this.propertyVarValues[j] = new MagicVar(mod.propertyVarValues[j]);
		}
	}

	public Type RealType
	{
		get
		{
			if (this.type == null)
			{
				this.type = Type.GetType(this.typeName);
			}
			return this.type;
		}
	}

	[SerializeField]
	public Type type;

	public string typeName;

	public int version;

	public string[] propertyNames = new string[0];

	public MagicVar[] propertyVarValues = new MagicVar[0];
}
