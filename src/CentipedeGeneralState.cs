/*
 * Runs the centipede tail's whole fight as the parent state: it starts and stops the fight and
 * keeps the sprite upright. It also watches health to switch boss steps. Each fixed step first
 * checks whether health has crossed the next step's threshold. On a crossing it plays the
 * step-change animation and sets startedStepChange. Later steps then wait for that animation to
 * end before placing the tail for the mega attack and sending it to "Attack".
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Spine.Unity;
using Magic.Helpers;
using static Magic.Helpers.MagicLinq;

[Serializable]
public class CentipedeGeneralState : Magic.StateMachine.State
{
    EnemyGroundStateMachine_Boss_Centipede_Tail enemyStatemachine;
    public float alphaChangeDuration=1.5f;
    public int alphaChangeCount=5;

    EnemyFight fight;
    List<Custom2DController> playersList;

    FightTail fightTail;

    /// <summary>
    /// Index into fightTail.allBossSteps. It is reset only in Init, so it carries over if this
    /// state is entered again.
    /// </summary>
    int currentStepIndex = 0;

    bool startedStepChange = false;
    Vector2 initialScale;
    AI2DController controller;
    public override void Init()
    {
        enemyStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;
        controller = StateMachine.controllerAI;

        currentStepIndex = 0;
        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;
        // Saved once, because CheckRotation overwrites the scale every fixed step.
        initialScale = StateMachine.transform.localScale;

        base.Init();
    }

    public override void Enter()
    {
        fightTail = (FightTail)GetState("AfterAttack");
        controller.GetplayersList(ref playersList);

        fight = controller.gameObject.GetComponentInParent<EnemyFight>();
        fight.StartFight();

        startedStepChange = false;

        base.Enter();
    }
    public override void UpdateState()
    {
        base.UpdateState();
    }
    public override void FixedUpdateState()
    {
        CheckNewStep();

        CheckRotation();

        base.FixedUpdateState();
    }


    private void CheckRotation()
    {
        // Between 90 and 270 degrees the tail faces left and would render upside down, so Y is
        // mirrored: z 180 gives scale y -initialScale.y.
        if (StateMachine.transform.rotation.eulerAngles.z > 90 && StateMachine.transform.rotation.eulerAngles.z <= 270)
        {
            StateMachine.transform.localScale = new Vector3(initialScale.x, -initialScale.y, 1);
        }
        else
        {
            StateMachine.transform.localScale = new Vector3(initialScale.x, initialScale.y, 1);
        }
    }

    private void CheckNewStep()
    {


        if (startedStepChange)
        {
            // The step change ends when the StepChange animation reaches 99% of its normalized
            // time, or as soon as the animator is already in MegaAttack.
            if ((controller.IsAnimatorStateWithNameActive("StepChange") && controller.GetAnimatorStateTime()>=.99f)||controller.IsAnimatorStateWithNameActive("MegaAttack"))
            {
                startedStepChange = false;
                

                // Starts 120 units above the mega-attack anchor and slides down to it, with 1 as
                // the move's duration argument.
                StateMachine.transform.position = fightTail.megaAttackPosition.position + Vector3.up * 120;
                StateMachine.StartCoroutine(MagicAnimation.MoveToTarget(StateMachine.transform, fightTail.megaAttackPosition.position, 1));
                StateMachine.transform.rotation = fightTail.megaAttackPosition.rotation;

                controller.RigidB2D.velocity = Vector2.zero;
                StateMachine.TransitionTo("Attack");
            }
        }
        else
        {
            bool changedStep = false;
            // Can skip several steps in one call. With thresholds 1, 0.66 and 0.33 and life ratio
            // 0.3, the index goes from 0 to 2 and only one step change plays.
            while (currentStepIndex < fightTail.allBossSteps.Length - 1 && fightTail.allBossSteps[currentStepIndex + 1].triggeredAtLifeRatio >= controller.HealthManager.CurrentLifeRatio)
            {
                currentStepIndex++;
                changedStep = true;
            }

            // No step change is started while the "Dead" state is active.
            if (changedStep&&!enemyStatemachine.IsStateActive("Dead"))
            {
                controller.DesactivateDamageReceiver(true);

                StateMachine.TransitionTo("FightGeneral");
                controller.AnimatorCrossFade("StepChange", .5f);
                // Step changes play with the animation's movement scaled tenfold; Enter of the
                // before-attack state sets the ratio back to 1.
                controller.CurrentXAnimMovementRatio = 10;
                controller.CurrentYAnimMovementRatio = 10;
                controller.AnimationEventHandler.Invoke("SetCanMoveMagicBox", Time.fixedDeltaTime);
                enemyStatemachine.hundredEyesAnimator.CrossFade("BigHit", .15f);

                startedStepChange = true;
            }
        }
    }
    public override void Exit()
    {
        controller.SetAlwaysFace(false);
        fight.StopFight();

        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage e = (EnemyStateMachineMessage)enumValue;
        switch (e)
        {
            case EnemyStateMachineMessage.HitReceived:
                // Turns on animator layer 1 fully so the hit reaction plays over the base
                // animation.
                controller.Animator.SetLayerWeight(1, 1);
                controller.Animator.SetTrigger("Hit");
                enemyStatemachine.hundredEyesAnimator.CrossFade("Hit", .15f);
                break;
            default:
                break;
        }
    }
}
