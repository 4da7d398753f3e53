/*
 * Makes a controlled enemy howl: Enter plays Call_Allies. Once timeBeforeCallAllies has passed,
 * unless HowlNoCallAlliesRule is active, CallAllies runs once. It turns every listed enemy that
 * can become an ally into an ally of this controller and sends it to NormalMovement. The state
 * returns to NormalMovement when the animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

/// <summary>
/// EnemyGroundControlled_Howl is the state where the controlled enemy howls and calls its allies
/// </summary>
[System.Serializable]
public class EnemyGroundControlled_Howl : State
{
    [Header("Howl State")]
    /// <summary>
    /// Call allies range
    /// </summary>
    public float CallAlliesRadius = 1000f;
    public float timeBeforeCallAllies = 1f;

    AI2DController controller;
    bool callAlliesDone;

    public override void Init()
    {
        
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        controller.AnimatorPlay("Call_Allies");
        callAlliesDone = false;
        base.Enter();
    }

    public override void UpdateState()
    {
        // The 0.1 s grace gives Call_Allies time to become active before its end is tested.
        if (timeSinceInState > 0.1f && !controller.IsAnimatorStateWithNameActive("Call_Allies"))
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }

        // callAlliesDone is cleared in Enter, so each howl calls allies at most once.
        if (callAlliesDone == false &&
            !SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.HowlNoCallAlliesRule) && 
            timeSinceInState > timeBeforeCallAllies)
        {
            callAlliesDone = true;
            CallAllies();
        }
        base.UpdateState();
    }

    void CallAllies()
    {
        List<GameObject> otherEnemies = EnemiesManager.MyInstance.GetAllEnemies();
        if (otherEnemies == null)
            return;
        // Keeps every enemy that has an AI2DController and canBecomeAlly, with no distance test.
        List<AI2DController> nPC = (from obj
                                   in (from obj in otherEnemies select obj.GetComponent<AI2DController>())
                                   where obj != null && obj.canBecomeAlly
                                   select obj).ToList();

        foreach (AI2DController item in nPC)
        {
            item.SetAlly(controller);
            item.stateMachine.TransitionTo("NormalMovement");
        }
        
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, ref bool value)
    {
        base.ReceiveMessage(enumValue, null);
    }

    public override void ReceiveMessage(Enum enumValue, ref object value)
    {
        base.ReceiveMessage(enumValue, null);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        // Stun cannot interrupt a howl.
        return tag != "Stun" && base.CanExitState(tag);

    }
}
