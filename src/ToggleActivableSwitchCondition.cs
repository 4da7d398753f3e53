/*
 * Reports every frame whether the listed ToggleActivables are in their required activated or
 * deactivated state. Either all of them must match or at least one, depending on onlyOneIsOk.
 */
using Magic.Helpers;
using UnityEngine;

public class ToggleActivableSwitchCondition : SwitchCondition
{
    [CustomToolTip(true, "activableSwitchConditionToolTip", 20f)]
    [Tooltip("If set to true, This Condition will be respected if at least one of the sub-condition is respected")]
    public bool onlyOneIsOk;// If at least one of the sub-condition is respected

    [Tooltip("The ToggleActivables that need to be activated")]
    public ToggleActivable[] needToBeActivated;
    [Tooltip("The ToggleActivables that need to be deactivated")]
    public ToggleActivable[] needToBeDeactivated;

    #region Update
    public void Update()
    {
        bool currentCondition = true;

        if (this.onlyOneIsOk)
        {
            // Any match is enough: one needed-activated entry that is on, or one
            // needed-deactivated entry that is off. Null entries never count, so with both arrays
            // empty the result is false.
            currentCondition = false;

            foreach (ToggleActivable activa in this.needToBeActivated)
            {
                if (activa != null && activa.activated)
                {
                    currentCondition = true;
                    break;
                }
            }

            if (!currentCondition)
            {
                foreach (ToggleActivable deactiva in this.needToBeDeactivated)
                {
                    if (deactiva != null && !deactiva.activated)
                    {
                        currentCondition = true;
                        break;
                    }
                }
            }
        }
        else
        {
            // Every non-null entry must match. Null entries are skipped, so empty arrays give
            // true.
            currentCondition = true;

            foreach (ToggleActivable activa in this.needToBeActivated)
            {
                if (activa != null && !activa.activated)
                {
                    currentCondition = false;
                    break;
                }
            }

            if (currentCondition)
            {
                foreach (ToggleActivable deactiva in this.needToBeDeactivated)
                {
                    if (deactiva != null && deactiva.activated)
                    {
                        currentCondition = false;
                        break;
                    }
                }
            }
        }

        // Sent without reset on every frame; the Switch only acts when its combined result
        // changes.
        this.OnConditionChanged(currentCondition);
    }
    #endregion // Update
}
