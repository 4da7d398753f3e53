/*
 * Runs the tail's defeat sequence. On entry the tail plays a get-off animation with damage turned
 * off. Physics ticks then teleport it high above nearlyDeadPos and ease it down until it hangs
 * there, and a coroutine on the controller waits, asks every player for a shared input and zooms
 * the camera. The request carries PlayersSuccess and PlayersFail as callbacks: success hands over
 * to a cinematic and destroys the boss, while failure heals it and lets FixedUpdateState send it
 * back into the fight through "Attack". The flags playerFailed, startedFalling and
 * startedCoroutine carry that progress between ticks and are reset in Enter.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using Spine.Unity;
using Rewired;

[System.Serializable]
public class CentipedeWaitingForDeath : State
{
    AI2DController controller;

    [ActionIdPropertyAttribute(typeof(RewiredActions))]
    public int actionNeededDuringKilling;

    public float maxTimeToReact = 3;
    public float timeToLaunchInputNeeded = 2;
    /// <summary>
    /// Passed, with maxTimeToReact, in the shared-input request that StartDeathEvent sends
    /// timeToLaunchInputNeeded seconds after the tail settles.
    /// </summary>
    public int numberOfNeededInputs = 3;

    public Transform nearlyDeadPos;

    public Transform zoomTarget;
    public Vector3 zoomTargetOffset = Vector3.zero;
    public float zoomSpeed = 1;
    public float zoomZValue = 10;

    public Activable cinematicToLaunchOnDeath, lockCamToDesactivate;

    EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;

    FightTail fightTail;

    bool playerFailed;
    bool startedFalling;
    bool startedCoroutine;

    float tailSize;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        // "AfterAttack" is one of the names the tail state machine gives FightTail, so this
        // fetches that instance to reach its megaAttackPosition after a failed kill.
        fightTail = (FightTail)StateMachine.GetState("AfterAttack");

        tailSize = tailStatemachine.tailSize;

        controller.AnimatorCrossFade("NearlyDead_GetOff", 0.3f);

        controller.DesactivateDamageReceiver(true);
        controller.RigidB2D.velocity = Vector2.zero;

        playerFailed = false;
        startedCoroutine = false;

        startedFalling = false;

        tailStatemachine.hundredEyesAnimator.CrossFade("Tired", 0.15f);

        base.Enter();
    }

    public override void Exit()
    {
        startedCoroutine = false;
        startedFalling = false;

        controller.ActivateDamageReceiver();

        FightZoom.StopZoom();

        base.Exit();
    }

    public override void FixedUpdateState()
    {
        if (playerFailed)
        {
            // After a fail, waits until StepChange has nearly finished (normalized time 0.99) or
            // MegaAttack has already begun, then moves the tail to the mega-attack spot and goes
            // to "Attack"; returning here skips the falling logic and the base update for this
            // tick.
            if ((controller.IsAnimatorStateWithNameActive("StepChange") && controller.GetAnimatorStateTime() >= 0.99f) || controller.IsAnimatorStateWithNameActive("MegaAttack"))
            {
                controller.ActivateDamageReceiver();

                playerFailed = false;

                StateMachine.transform.position = fightTail.megaAttackPosition.position;
                StateMachine.transform.rotation = fightTail.megaAttackPosition.rotation;

                controller.RigidB2D.velocity = Vector2.zero;

                StateMachine.TransitionTo("Attack");
                return;
            }
        }

        if (!startedCoroutine && !startedFalling)
        {
            // The fall starts once GetCloser is playing or GetOff has nearly ended; the tail is
            // first placed 100 units plus one tail length above nearlyDeadPos so it drops in from
            // above.
            if (controller.IsAnimatorStateWithNameActive("NearlyDead_GetCloser") || (controller.IsAnimatorStateWithNameActive("NearlyDead_GetOff") && controller.GetAnimatorStateTime() > 0.99f))
            {
                startedFalling = true;

                float offset = 100;
                StateMachine.transform.position = nearlyDeadPos.position + Vector3.up * (offset + tailSize * 1);
                StateMachine.transform.rotation = nearlyDeadPos.rotation;
            }
        }

        if (!startedCoroutine && startedFalling)
        {
            float speed = 3;

            float minDist = 1;

            Vector3 target = nearlyDeadPos.position + Vector3.up * (tailSize * 1);

            // Each tick covers fixedDeltaTime*3 of the remaining distance (6% with a 0.02 s step),
            // so the tail slows as it nears and stops within 1 unit. startedCoroutine stays true
            // until Exit, so neither the fall nor the request repeats after a failed attempt.
            if (Vector2.Distance(StateMachine.transform.position, target) < minDist)
            {
                startedCoroutine = true;
                controller.AnimatorCrossFade("NearlyDead_Idle", 0.3f);

                controller.StartCoroutine(StartDeathEvent());
            }
            else
            {
                StateMachine.transform.rotation = nearlyDeadPos.rotation;

                StateMachine.transform.position = Vector3.Lerp(StateMachine.transform.position, target, Time.fixedDeltaTime * speed);
            }
        }


        base.FixedUpdateState();
    }

    IEnumerator StartDeathEvent()
    {
        yield return new WaitForSeconds(timeToLaunchInputNeeded);

        EventManager.SendMessage(new InputNeededFromEveryOne_Parameters()
        {
            actionNeeded = actionNeededDuringKilling,
            maxTimeToReact = maxTimeToReact,
            toRunIfFail = PlayersFail,
            toRunIfSuccess = PlayersSuccess,
            numberOfInputsNeeded = numberOfNeededInputs,
            toActivateIfFail = null,
            toActivateIfSuccess = null,
            neededInputGraphicPosition = null
        }, CustomMessage.InputFromEveryOneNeeded);

        // Zoom has infinite duration; PlayersSuccess, PlayersFail and Exit each stop it.
        FightZoom.PerformZoom(zoomTarget, zoomTargetOffset, zoomSpeed, zoomZValue, Mathf.Infinity);
    }


    public void PlayersSuccess()
    {
        FightZoom.StopZoom();

        lockCamToDesactivate.Deactivate();
        cinematicToLaunchOnDeath.Activate();

        // The second argument delays destruction of the boss object by one second.
        Object.Destroy(StateMachine.gameObject, 1);
    }

    public void PlayersFail()
    {
        // Clears the dead flag and restores 20% of max life, e.g. 200 for a maxLife of 1000, so
        // the fight can resume.
        controller.IsDead = false;
        controller.HealthManager.ApplyHeal(controller.HealthManager.maxLife * 0.2f);

        playerFailed = true;

        FightZoom.StopZoom();

        tailStatemachine.hundredEyesAnimator.CrossFade("Idle", 0.15f);
        controller.AnimatorCrossFade("StepChange", 0.3f);
    }

    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {

    }
}
