/*
 * Data and logic for AI special behaviors: each behavior pairs a set of conditions with a state to
 * enter and a rate. SpecialBehaviors checks its behaviors in array order on each call and moves
 * the controller's state machine to the first one whose conditions hold and whose random roll
 * passes. Concrete conditions derive from the abstract MonoBehaviour.
 */
using UnityEngine;

//BL_SpecialBehavior
[System.Serializable]
public class SpecialBehavior
{
    public SpecialBehaviorCondition[] allConditions;

    /// <summary>
    /// True requires every condition to hold and false at least one; with an empty list, true
    /// passes and false fails.
    /// </summary>
    [Header("Conditions")]
    public bool needAllConditions = true;

    [Header("Effect")]
    [VelveTec.StateName]
    public string stateToGo;

    [Header("General")]
    [Tooltip("How many time (avrg) the behavior will happen every seconds. The higher it is, the most chance it has to be chosen")]
    public float happenRandomlyEvery = 0.5f;

}
//BL_SpecialBehaviorEnd

//BL_SpecialBehaviorsList
[System.Serializable]
public class SpecialBehaviors
{
    public SpecialBehavior[] allBehaviors;

    public bool CheckGoToSpecialBehavior(AI2DController controller, EnemySizeCategory sizeCategory, float deltaTime)
    {
        //Archive Fight Controller
        if (!controller.FightE.CanChooseToAttack)
        {
            // Nothing is chosen while the fight controller forbids choosing to attack.
            return false;
        }

        foreach (SpecialBehavior item in allBehaviors)
        {
            bool isRespected = true;
            if (item.needAllConditions)
            {
                foreach (SpecialBehaviorCondition condition in item.allConditions)
                {
                    if (!condition.IsConditionRespected(controller, sizeCategory, deltaTime))
                    {
                        isRespected = false;
                        break;
                    }
                }
            }
            else
            {
                isRespected = false;
                foreach (SpecialBehaviorCondition condition in item.allConditions)
                {
                    //At least one success
                    if (condition.IsConditionRespected(controller, sizeCategory, deltaTime))
                    {
                        isRespected = true;
                        break;
                    }
                }
            }

            // The chance per call is deltaTime times the rate: at 0.5 and 60 frames per second it
            // is about 0.0083 per frame, about 0.5 times per second on average. The first behavior
            // that passes wins, and later ones are not checked.
            if (isRespected && Random.value < deltaTime * item.happenRandomlyEvery)
            {
                controller.stateMachine.TransitionTo(item.stateToGo);
                return true;
            }

        }
        return false;
    }
}

//BL_SpecialBehaviorEnd

//BL_SpecialBehaviorCondition
[System.Serializable]
public abstract class SpecialBehaviorCondition : MonoBehaviour
{
    public enum SpecialBehaviorConditionType
    {
        InFightZone,
    }

    public abstract bool IsConditionRespected(AI2DController controller, EnemySizeCategory sizeCategory, float deltaTime);
}

//BL_SpecialBehaviorConditionEnd
