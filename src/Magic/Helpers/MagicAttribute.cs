using System;
using UnityEngine;

namespace Magic.Helpers
{
	/// <summary>
	/// Affiche une liste de bouton pour choisir les bits du layer choisi
	/// </summary>
	public class BitMaskAttribute : PropertyAttribute
	{
		public BitMaskAttribute() {}
	}

	/// <summary>
	/// Affiche la liste des particules possible
	/// </summary>
	public class FxNameAttribute : PropertyAttribute
	{
		public FxNameAttribute()
		{
			
		}
	}
	
	/// <summary>
	/// Affiche la liste des particules de personnages
	/// </summary>
	public class CharacterFxNameAttribute : PropertyAttribute
	{
		public CharacterFxNameAttribute()
		{
			
		}
	}


	/// <summary>
	/// Affiche la liste des dialogues
	/// </summary>
	public class DialogNameAttribute : PropertyAttribute
	{
		public DialogNameAttribute()
		{
			
		}
	}
	
	/// <summary>
	/// Affiche la liste des collectibles
	/// </summary>
	public class CollectibleNameAttribute : PropertyAttribute
	{
		public CollectibleNameAttribute()
		{
			
		}
	}
	
	public class I2TermAttribute : PropertyAttribute
	{
		public I2TermAttribute()
		{
			
		}
	}

	/// <summary>
	/// Affiche la liste des events audio possibles
	/// </summary>
	public class AudioEventAttribute : PropertyAttribute
	{
		public AudioEventAttribute()
		{
			
		}
	}
	
	public class ReferenceTooltipAttribute : PropertyAttribute
	{
		public ReferenceTooltipAttribute()
		{
			
		}
	}
	
	/// <summary>
	/// Affiche la liste des assetbundles
	/// </summary>
	public class AssetBundleAttribute : PropertyAttribute
	{
		public AssetBundleAttribute()
		{
			
		}
	}
	
	/// <summary>
	/// Affiche une string en click déroulent qu'on a spécifié comme un enum
	/// </summary>
	public class EnumAttr : PropertyAttribute
	{
		/// <summary>
		/// The enum whose names the string field is shown as picking from.
		/// </summary>
		public Type enumType;
		public EnumAttr(Type enumType)
		{
			this.enumType = enumType;
		}
	}
	
	/// <summary>
	/// Différents type de HideOnCondition sur lesquels on va pouvoir jouer (valeurs booléennes, enums ou child de base)
	/// </summary>
	public abstract class ConditionAttribute : PropertyAttribute
	{
		//les types de conditions
		public enum ConditionType {none, boolCondition, enumCondition, typeCondition }
		//le type de cette condition
		public readonly ConditionType conditionType = ConditionType.none;
		//le nom du champ de la condition
		public string conditionField;
		//le type dont va dépendre la condition (plutôt pour un enum)
		public readonly Type neededType;
		//les types d'enum sur lesquels on veut que l'attribut soit affecté
		public readonly object[] neededEnumValues;
		//les types auquel on soumet cette propriété
		public readonly Type[] acceptedTypes;
		//l'état de la condition
		public readonly bool reverse = false;

		/// <summary>
		/// This constructor is private, so every usable condition has to state its field or its
		/// types.
		/// </summary>
		private ConditionAttribute()
		{
			conditionType = ConditionType.none;
			MagicDebug.DebugLogWarning("Need parameters to use HideOnCondition attribute", null);
		}
		
		//Hide on bool condition
		public ConditionAttribute(string conditionField, bool reverse)
		{
			conditionType = ConditionType.boolCondition;
			this.conditionField = conditionField;
			this.reverse = reverse;
		}
		
		public ConditionAttribute(string conditionField, Type containerType, bool reverse)
		{
			conditionType = ConditionType.boolCondition;
			this.conditionField = conditionField;
			neededType = containerType;
			this.reverse = reverse;
		}
		
		//hide on enum condition
		public ConditionAttribute(string conditionField, Type enumType, object neededEnumValue, bool reverse)
		{
			conditionType = ConditionType.enumCondition;
			this.conditionField = conditionField;
			neededType = enumType;
			// A single enum value is wrapped in an array, so one value and many values are checked
			// the same way.
			neededEnumValues = new object[]{neededEnumValue};
			this.reverse = reverse;
		}
		
		public ConditionAttribute(string conditionField, object[] neededEnumValues, Type enumType, bool reverse)
		{
			conditionType = ConditionType.enumCondition;
			this.conditionField = conditionField;
			neededType = enumType;
			this.neededEnumValues = neededEnumValues;
			this.reverse = reverse;
		}
		
		//hide on object type condition
		public ConditionAttribute(Type[] typeTab, bool reverse)
		{
			// Type conditions have no conditionField. They test the types in acceptedTypes.
			conditionType = ConditionType.typeCondition;
			acceptedTypes = typeTab;
			this.reverse = reverse;
		}
		
		//hide on object type condition
		public ConditionAttribute(Type typeTab, bool reverse)
		{
			conditionType = ConditionType.typeCondition;
			acceptedTypes = new Type[]{typeTab};
			this.reverse = reverse;
		}
	}
	
	/// <summary>
	/// Cache l'inspecteur des propriétés si la condition est respectée
	/// </summary>
	public class ShowOnCondition : ConditionAttribute
	{
		public ShowOnCondition(string conditionField, bool reverse = false) : base(conditionField, reverse)
		{  }        
		
		public ShowOnCondition(string conditionField, Type containerType, bool reverse  = false) : base(conditionField, containerType, reverse)
		{  }

		public ShowOnCondition(string conditionField, Type enumType, object neededEnumValue, bool reverse = false) : base(conditionField, enumType, neededEnumValue, reverse)
		{  }

		public ShowOnCondition(string conditionField, object[] neededEnumValues, Type enumType, bool reverse = false) : base(conditionField, neededEnumValues, enumType, reverse)
		{  }

		public ShowOnCondition(Type[] typeTab, bool reverse = false) : base(typeTab, reverse)
		{  }

		public ShowOnCondition(Type typeTab, bool reverse = false) : base(typeTab, reverse)
		{  }
	}
	
	/// <summary>
	/// Désactive l'inspecteur des propriétés si la condition est respectée
	/// </summary>
	public class DisableOnCondition : ConditionAttribute
	{
		public DisableOnCondition(string conditionField, bool reverse = false) : base(conditionField, reverse)
		{  }        
		
		public DisableOnCondition(string conditionField, Type containerType, bool reverse  = false) : base(conditionField, containerType, reverse)
		{  }

		public DisableOnCondition(string conditionField, Type enumType, object neededEnumValue, bool reverse = false) : base(conditionField, enumType, neededEnumValue, reverse)
		{  }

		public DisableOnCondition(string conditionField, object[] neededEnumValues, Type enumType, bool reverse = false) : base(conditionField, neededEnumValues, enumType, reverse)
		{  }

		public DisableOnCondition(Type[] typeTab, bool reverse = false) : base(typeTab, reverse)
		{  }

		public DisableOnCondition(Type typeTab, bool reverse = false) : base(typeTab, reverse)
		{  }
	}
	
	/// <summary>
	/// Carries the name of the field to write and the new value as text. When valueToChange is not
	/// given, it stays as an empty string.
	/// </summary>
	public class SetValue : PropertyAttribute
	{
		public string valueToChange = string.Empty;
		public string newValue;
		public bool shouldSearchPropertyInSerlizalizedObject;

		public SetValue(string valueToChange, string newValue, bool shouldSearchPropertyInSerlizalizedObject = true)
		{
			this.valueToChange = valueToChange;
			this.newValue = newValue;
			this.shouldSearchPropertyInSerlizalizedObject = shouldSearchPropertyInSerlizalizedObject;
		}

		/// <summary>
		/// Only the new value is given here, and valueToChange is left empty.
		/// </summary>
		public SetValue(string newValue, bool shouldSearchPropertyInSerlizalizedObject = true)
		{
			this.newValue = newValue;
			this.shouldSearchPropertyInSerlizalizedObject = shouldSearchPropertyInSerlizalizedObject;
		}
	}
	
	/// <summary>
	/// Puts a button in the inspector that calls the method named by MethodName.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class InspectorButtonAttribute : PropertyAttribute
	{
		public string buttonText;
		public const float kDefaultButtonWidth = 80;

		public readonly string MethodName;

		private float _buttonWidth;

		public InspectorButtonAttribute(string MethodName, float buttonWidth = kDefaultButtonWidth, string buttonText = "")
		{
			this.MethodName = MethodName;

			// Goes through the ButtonWidth property. When no width is given, it defaults to 80.
			this.ButtonWidth = buttonWidth;
			this.buttonText = buttonText;
		}

		public float ButtonWidth
		{
			get { return _buttonWidth; }
			set { _buttonWidth = value; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class CustomToolTip : PropertyAttribute
	{
		public string text;
		public readonly float spaceAfter;
		public readonly bool textIsVariable;

		/// <summary>
		/// textIsVariable stays false with this constructor, so the text is used as it is written.
		/// </summary>
		public CustomToolTip(string text, float spaceAfter = 0)
		{
			this.text = text;
			this.spaceAfter = spaceAfter;
		}
		
		public CustomToolTip(bool textIsVariable, string text, float spaceAfter = 0)
		{
			this.text = text;
			this.spaceAfter = spaceAfter;
			this.textIsVariable = textIsVariable;
		}
	}
}
