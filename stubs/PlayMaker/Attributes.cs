// Stand-in for PlayMaker's editor attributes and their enums (HutongGames.PlayMaker; the real library can't be had here).
using System;

namespace HutongGames.PlayMaker
{
    public enum ActionCategory
    {
        Animation, Application, Audio, Camera, Character, Color, Debug, Device, Effects, Events, GameObject, GameLogic,
        GUI, GUIElement, GUILayout, Input, Lights, Logic, Material, Math, Movie, Network, Physics, PlayerPrefs, Renderer,
        RenderSettings, ScriptControl, StateMachine, String, Time, Transform, Vector3, Level, Rect, Trigonometry,
        Physics2D, Vector2, Quaternion, Animator, Array, Enum, UI, Scene, Tween
    }

    public enum UIHint
    {
        None, TextArea, Behaviour, Script, Method, Coroutine, Animation, Tag, Layer, Description, Variable, ScriptComponent,
        Comment, NamedColor, NamedTexture, FsmName, FsmEvent, FsmFloat, FsmInt, FsmBool, FsmString, FsmVector3,
        FsmGameObject, FsmColor, FsmRect, FsmMaterial, FsmTexture, FsmQuaternion, FsmObject, FsmVector2, FsmEnum,
        FsmArray, AnimatorFloat, AnimatorBool, AnimatorInt, AnimatorTrigger, SortingLayer, TagMenu, ScriptableObject
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class ActionCategoryAttribute : Attribute
    {
        public string Category { get; private set; }
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class TooltipAttribute : Attribute
    {
        public string Text { get; private set; }
        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class HelpUrlAttribute : Attribute
    {
        public string Url { get; private set; }
        public HelpUrlAttribute(string url) { Url = url; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class UIHintAttribute : Attribute
    {
        public UIHint Hint { get; private set; }
        public UIHintAttribute(UIHint hint) { Hint = hint; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed partial class CheckForComponentAttribute : Attribute
    {
        public Type[] Types { get; private set; }
        public CheckForComponentAttribute(params Type[] types) { Types = types; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class ArrayEditorAttribute : Attribute
    {
        public VariableType VariableType { get; private set; }
        public string ElementName { get; private set; }
        public int FixedSize { get; private set; }
        public int MinSize { get; private set; }
        public int MaxSize { get; private set; }

        public ArrayEditorAttribute(VariableType variableType, string elementName = "", int fixedSize = 0, int minSize = 0, int maxSize = 65536)
        {
            VariableType = variableType;
            ElementName = elementName;
            FixedSize = fixedSize;
            MinSize = minSize;
            MaxSize = maxSize;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class ObjectTypeAttribute : Attribute
    {
        public Type ObjectType { get; private set; }
        public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class HasFloatSliderAttribute : Attribute
    {
        public float MinValue { get; private set; }
        public float MaxValue { get; private set; }
        public HasFloatSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class CompoundArrayAttribute : Attribute
    {
        public string Name { get; private set; }
        public string FirstArrayName { get; private set; }
        public string SecondArrayName { get; private set; }
        public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName)
        {
            Name = name;
            FirstArrayName = firstArrayName;
            SecondArrayName = secondArrayName;
        }
    }
}
