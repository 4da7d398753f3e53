using UnityEngine;
using System;
using Magic;
using Magic.Helpers;
using VelveTec;
using UnityEngine.Events;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class AnimatorParametersSwitchCondition : ReferenceSwitchCondition
{
    public enum ParameterType { boolType, floatType, intType }
    
    [Header("Parameter")]
    public ParameterType paramType;
    public string parameterToCompare;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.boolType, false)]
    public bool boolValueToCompare;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.floatType, false)]
    public float floatValueToCompare;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.intType, false)]
    public int intValueToCompare;

    [ShowOnCondition("ShowConditionType")]
    public MagicMath.FloatConditionType conditionType;

    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Animator), typeof(Custom2DController)};
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public bool ShowConditionType
    {
        get
        {
            return (paramType == ParameterType.floatType || paramType == ParameterType.intType);
        }
    }

    public override void OnEnable()
    {
        respectsConditionCallback[typeof(GameObject)] = (obj) => AnimatorCheck((obj as GameObject).GetComponentInChildren<Animator>());
        respectsConditionCallback[typeof(Animator)] = (obj) => AnimatorCheck(obj as Animator);
        respectsConditionCallback[typeof(Custom2DController)] = (obj) => AnimatorCheck((obj as Custom2DController).Animator);

        base.OnEnable();
    }

    public bool AnimatorCheck(Animator animator)
    {
        if (animator == null)
            return false;

        bool ret = true;
        return ret;
    }
}
