/*
 * Gives ReferenceSwitchCondition per-type checks that compare an object's current life against
 * valueToCompare using conditionType. GameObjects are checked through their HealthManagerGeneric
 * component and controllers through their HealthManager; the base class handles Reference
 * components and the all-or-any rule.
 */
using Magic.Helpers;
using System;
using UnityEngine;

/// <summary>
/// Switch on when the life points of the referenced objects respect the condition
/// </summary>
public class LifePointSwitchCondition : ReferenceSwitchCondition
{

  public MagicMath.FloatConditionType conditionType;
  public float valueToCompare;

  public override Type[] CompatibleTypes => compatibleTypes;

  private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(HealthManagerGeneric), typeof(Custom2DController) };

  public override void OnEnable()
  {
    // Registered before base.OnEnable so the callbacks exist when references are enabled. They are
    // set again on each enable because the base OnDisable clears the dictionaries.
    this.respectsConditionCallback[typeof(GameObject)] = obj => this.LifePointCheck((obj as GameObject).GetComponent<HealthManagerGeneric>());
    this.respectsConditionCallback[typeof(HealthManagerGeneric)] = obj => this.LifePointCheck(obj as HealthManagerGeneric);
    this.respectsConditionCallback[typeof(Custom2DController)] = obj => this.LifePointCheck((obj as Custom2DController).HealthManager);
    base.OnEnable();
  }

  public bool LifePointCheck(HealthManagerGeneric healthManager)
  {
    // Objects without a health component never satisfy the condition, whatever the comparison.
    if (healthManager == null)
    {
      return false;
    }

    return MagicMath.CompareValues(healthManager.CurrentLife, this.valueToCompare, this.conditionType);
  }
}
