/*
 * Runs the vulnerable phase the centipede tail enters after its life runs out. On entry it listens
 * for player hits, enables the weakness collider, disables the general hit receivers and resets
 * its own life pool and timer. Hits on the weakness or on the controller's object drain that pool.
 * Emptying it advances the boss step, or leads to Dead on the final step, while running out of
 * time returns to AfterAttack. In every case it waits for the matching animation to end and then
 * clears the general state's tired flag before transitioning.
 */
using System;
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class CentipedeTired : State
{
    /// <summary>
    /// A separate life pool for this phase, refilled on every entry. With 5 and hits of 2, it drops
    /// to 3, then 1, then -1, so the weakness breaks on the third hit.
    /// </summary>
    public float maxLifeDuringTired = 5;
    [NonSerialized] public float currentLife = 5;
    
    [Header("Behavior")]
    [Tooltip("Duration in seconds")]
    public float tiredDuration = 5;

    [Header("Weakness")] 
    public Collider2D weakness;
    
    [Header("Animation")]
    public string tiredAnimName = "Tired";
    public string weaknessBrokenAnimName = "WeaknessBroken";
    public string returnToIdleAnimName = "TiredLoop_ToIdle"; 

    [Header("Activable to turn at end")]
    public Activable atEndActivable;
    
    #region Private Variables
    private AI2DController controller;
    private EnemyGroundStateMachine_Boss_Centipede_TailV2 tailStatemachine;
    private CentipedeGeneralStateV2 generalState;
    private FightTailV2 fightTail;
    #endregion
    
    private float timeSinceStarted;
    private bool end;
    
    #region  State logic
	
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_TailV2)StateMachine;
        generalState = (CentipedeGeneralStateV2)tailStatemachine.GetState("FightGeneral");
        fightTail = (FightTailV2)tailStatemachine.GetState("AfterAttack");

        currentLife = maxLifeDuringTired;
        base.Init();
    }
    public override void Enter()
    {
        // Subscribed on Enter and removed on Exit, so hits count only while this state is active.
        EventManager.AddListener(CustomMessage.PlayerHitEnemy, PlayerHit);

        weakness.enabled = true;
        generalState.DesactivateAllColliderReceiver();
        controller.AnimatorCrossFade(tiredAnimName, 0.1f);
        timeSinceStarted = 0;
        end = false;
        currentLife = maxLifeDuringTired;

        
        base.Enter();
    }

    public override void Exit()
    {
        EventManager.RemoveListener(CustomMessage.PlayerHitEnemy, PlayerHit);

        weakness.enabled = false;
        generalState.ActivateAllColliderReceiver();
        base.Exit();
    }
    public override void UpdateState()
    {
        // end stops the timer once either outcome has begun, so TooLate is not triggered again
        // while the closing animation plays.
        if(end) return;
        
        timeSinceStarted += Time.deltaTime;
        if (timeSinceStarted > tiredDuration)
        {
            TooLate();
        }
        
        base.UpdateState();
    }
    #endregion

    private void PlayerHit(object obj)
    {
        if (obj is FightComponent.HitInfo)
        {
            FightComponent.HitInfo hitInfo = (FightComponent.HitInfo) obj;
            // A hit counts whether it lands on the weakness collider's object or on the
            // controller's own object.
            if (hitInfo.victim == weakness.gameObject || hitInfo.victim == controller.gameObject)
            {
                currentLife -= hitInfo.damageValue;
                if (currentLife <= 0)
                {
                    WeaknessDestroyed();
                }
            }
        }
    }

    private void WeaknessDestroyed()
    {
        end = true;
        weakness.enabled = false;
        controller.AnimatorCrossFade(weaknessBrokenAnimName, 0.3f);
        currentLife = maxLifeDuringTired;
        
        // The final step ends the fight. With three steps, index 2 leads to Death, while index 0
        // or 1 advances the step and returns to AfterAttack.
        if (generalState.currentStepIndex >= fightTail.allBossSteps.Length-1)
        {
            controller.StartCoroutine(MagicAnimation.LaunchAtEndOfAnim(controller.Animator, weaknessBrokenAnimName,
                    Death));
        }
        else
        {
            generalState.GoToNextStep();
            controller.StartCoroutine(MagicAnimation.LaunchAtEndOfAnim(controller.Animator, weaknessBrokenAnimName,
                    ChangeState));
        }
    }

    private void Death()
    {
        generalState.EndOfTired();
        StateMachine.TransitionTo("Dead");
    }
    
    private void TooLate()
    {
        end = true;
        weakness.enabled = false;
        controller.AnimatorCrossFade(returnToIdleAnimName, 0.3f);
        controller.StartCoroutine(MagicAnimation.LaunchAtEndOfAnim(controller.Animator, returnToIdleAnimName,
            ChangeState));
    }

    private void ChangeState()
    {
        if (atEndActivable)
        {
            atEndActivable.Activate();
        }
        // A large heal, so life is above zero again when EndOfTired rearms the general state's
        // zero-life check.
        controller.HealthManager.ApplyHeal(999);
        generalState.EndOfTired();
        StateMachine.TransitionTo("AfterAttack");
    }
}
