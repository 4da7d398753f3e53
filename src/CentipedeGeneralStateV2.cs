/*
 * Runs the parent fight state of the centipede tail. Entering it starts the EnemyFight found above
 * the controller, and leaving it stops that fight and turns off always-facing. Each fixed step it
 * checks health once per tired cycle; at a zero life ratio it flags the AfterAttack state so that
 * state's next entry goes to Tired, and EndOfTired rearms the check. It also holds the boss step
 * index that the attack chooser and the tired state read and advance, and it switches the
 * hit-receiving colliders for the tired and death phases.
 */
using System;
using Magic;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class CentipedeGeneralStateV2 : State
{
    /// <summary>
    /// Colliders switched as one group by the two methods below; the tired and death states turn
    /// them off, and leaving Tired turns them back on.
    /// </summary>
    public Collider2D[] allColliderReceiver;
    
    #region Private Variables
    private EnemyFight fight;
	
    private FightTailV2 fightTail;
	
    private AI2DController controller;
	
    /// <summary>
    /// Index into FightTailV2.allBossSteps. Init sets it to 0, and after that it only rises through
    /// GoToNextStep.
    /// </summary>
    [NonSerialized, HideInInspector]
    public int currentStepIndex;
    private bool alreadyTired;
	#endregion
	
    #region  State logic
	
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        currentStepIndex = 0;
        fightTail = (FightTailV2)GetState("AfterAttack");
        base.Init();
    }

    public override void Enter()
    {
        fight = controller.gameObject.GetComponentInParent<EnemyFight>();
        fight.StartFight();
        
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        CheckNewStep();
        base.FixedUpdateState();
    }

    public override void Exit()
    {
      
        controller.SetAlwaysFace(false);
        fight.StopFight();
        base.Exit();
    }
    
    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage message = (EnemyStateMachineMessage) enumValue;
        switch (message)
        {
            case EnemyStateMachineMessage.HitReceived:
            {
                // Skipping the trigger while a Hit-tagged state is playing keeps repeated hits
                // from restarting the hit animation.
                if (!controller.IsAnimatorStateWithTagActive("Hit"))
                {
                    controller.Animator.SetTrigger("Hit");
                }

                break;
            }
        }
    }

    public void GoToNextStep()
    {
        currentStepIndex++;
    }
    #endregion

    private void CheckNewStep()
    {
        // The guard makes the tired request go out once, because life stays at or below zero until
        // healed. It stays true until CentipedeTired calls EndOfTired.
        if(alreadyTired) return;
        
        // GO TIRED
        if (controller.HealthManager.CurrentLifeRatio <= 0)
        {
            alreadyTired = true;
            fightTail.ForceNextStateTired();
        }
    }

    public void DesactivateAllColliderReceiver()
    {
        foreach (Collider2D collider in allColliderReceiver)
        {
            collider.enabled = false;
        }
    }
    
    public void ActivateAllColliderReceiver()
    {
        foreach (Collider2D collider in allColliderReceiver)
        {
            collider.enabled = true;
        }
    }

    public void EndOfTired()
    {
        alreadyTired = false;
    }
}
