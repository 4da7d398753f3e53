/*
 * Reference-based switch condition that holds when the referenced controller's state machine has
 * neededState active.
 */
using System;
using UnityEngine;

public class StateMachineSwitchCondition : ReferenceSwitchCondition
{
    [Space]
    public string neededState;

    #region Setup
    private static readonly Type[] compatibleTypes =
    {
        typeof(GameObject),
        typeof(Reference),
        typeof(Custom2DController)
    };

    public override Type[] CompatibleTypes { get { return StateMachineSwitchCondition.compatibleTypes; } }

    public override void OnEnable()
    {
        // Callbacks for the accepted types are registered before base.OnEnable runs. A GameObject
        // is first resolved to its Custom2DController component, and no callback is set here for
        // Reference.
        this.respectsConditionCallback[typeof(GameObject)] =
            (UnityEngine.Object obj) => this.StateCheck((obj as GameObject).GetComponent<Custom2DController>());
        this.respectsConditionCallback[typeof(Custom2DController)] =
            (UnityEngine.Object obj) => this.StateCheck(obj as Custom2DController);

        base.OnEnable();
    }

    public bool StateCheck(Custom2DController controller)
    {
        if(controller.stateMachine.IsStateActive(neededState))
        {
            return true;
        }
        return false;
    }
    #endregion
}
