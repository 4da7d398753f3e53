/*
 * Sets one Animator parameter, of bool, float or int type, to a configured value on referenced
 * Animators or on the first Animator in a referenced GameObject's hierarchy. Only activation
 * changes anything; deactivation returns at once.
 */
using UnityEngine;
using System;
using Magic.Helpers;

[AddComponentMenu("Activable/AnimatorParametersTargetActivable")]
public class AnimatorParametersTargetActivable : ReferenceActivable
{
    public enum ParameterType
    {
        boolType,
        floatType,
        intType
    }

    public ParameterType paramType;
    public string parameterToChange;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.boolType)]
    public bool newBoolValue;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.floatType)]
    public float newFloatValue;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.intType)]
    public int newIntValue;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.floatType)]
    public bool setRandomValue;
    [ShowOnCondition("paramType", typeof(ParameterType), ParameterType.floatType)]
    public int randomMaxValue;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    public override void OnEnable()
    {
        // The GameObject itself and its children are searched for an Animator; if none is found,
        // ChangeAnimatorParameter gets null and returns.
        activationCallbacks[typeof(GameObject)] = (activated, reference) => ChangeAnimatorParameter(activated, (reference as GameObject).GetComponentInChildren<Animator>());
        activationCallbacks[typeof(Animator)] = (activated, reference) => ChangeAnimatorParameter(activated, reference as Animator);
        base.OnEnable();
    }

    private void ChangeAnimatorParameter(bool activated, Animator reference)
    {
        // The implicit bool test on the Animator also treats a destroyed Animator as absent.
        if (!activated || !reference)
            return;
        
        switch (paramType)
        {
            case ParameterType.boolType:
                reference.SetBool(parameterToChange, newBoolValue);
                break;
            case ParameterType.floatType:
                float newFloatValueR = newFloatValue;
                // The random value replaces newFloatValue entirely. Both bounds are ints, so the
                // int overload of Range is used and the maximum is excluded: a randomMaxValue of 5
                // gives a whole number from 0 to 4, which is stored as a float.
                if (setRandomValue)
                {
                    newFloatValueR = UnityEngine.Random.Range(0, randomMaxValue);
                }
                reference.SetFloat(parameterToChange, newFloatValueR);
                break;
            case ParameterType.intType:
                reference.SetInteger(parameterToChange, newIntValue);
                break;
        }
    }

    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Animator) };
}
