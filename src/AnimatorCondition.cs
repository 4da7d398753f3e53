/*
 * Decides whether an animator is in a given state, matched by name or by tag on one layer, and
 * optionally whether that state's normalized time passes a comparison. OnEnable registers one
 * callback per supported object type in respectsConditionCallback. Each callback resolves an
 * Animator and passes it to AnimatorCheck.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class AnimatorCondition : ReferenceSwitchCondition
{
    public enum AnimNameType
    {
        name, tag
    }
    
    [Header("General")]
    public int layer;
    
    [Header("StateCheck")]
    public AnimNameType stateNameType;
    public string stateName;
    
    [Header("TimeCheck")]
    public bool animatorTimeCheck;
    [ShowOnCondition("animatorTimeCheck", false)]
    public MagicMath.FloatConditionType conditionType;
    [ShowOnCondition("animatorTimeCheck", false)]
    public float valueToCompare;

    /// <summary>
    /// These are the types the base condition accepts. OnEnable registers callbacks for GameObject,
    /// Animator and Custom2DController.
    /// </summary>
    private static readonly Type[] compatibleTypes = {typeof(GameObject), typeof(Reference), typeof(Animator), typeof(Custom2DController)};
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public override void OnEnable()
    {
        // For a GameObject, the first Animator found on it or on its children is checked.
        respectsConditionCallback[typeof(GameObject)] = delegate (UnityEngine.Object obj)
        {
            return AnimatorCheck((obj as GameObject).GetComponentInChildren<Animator>());
        };
        respectsConditionCallback[typeof(Animator)] = delegate (UnityEngine.Object obj)
        {
            return AnimatorCheck(obj as Animator);
        };
        respectsConditionCallback[typeof(Custom2DController)] = delegate (UnityEngine.Object obj)
        {
            return AnimatorCheck((obj as Custom2DController).Animator);
        };
        base.OnEnable();
    }

    public bool AnimatorCheck(Animator animator)
    {
        // A missing animator, or one whose object is inactive in the hierarchy, always fails the
        // condition.
        if (animator == null || !animator.gameObject.activeInHierarchy)
            return false;
        
        // Starting at true means a stateNameType outside both cases passes the state check.
        bool result = true;
        switch (stateNameType)
        {
	        case AnimNameType.name:
		        result = animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName);
		        break;
	        case AnimNameType.tag:
		        result = animator.GetCurrentAnimatorStateInfo(layer).IsTag(stateName);
		        break;
        }

        // The time comparison runs only after the state matched. normalizedTime keeps completed
        // loops in its integer part, so 1.25 is a quarter into the second loop. A greater-than
        // test against 0.5 therefore passes at both 0.75 and 1.25.
        if (result && animatorTimeCheck)
        {
            if (!MagicMath.CompareValues(animator.GetCurrentAnimatorStateInfo(layer).normalizedTime, valueToCompare, conditionType))
            {
                result = false;
            }
        }
        
        return result;
    }
}
