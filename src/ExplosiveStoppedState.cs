/*
 * Handles an explosive enemy's stopped phase. Enter turns off contact explosion and the explosive
 * effects, plays a grounded or falling stopped animation, and spawns a stopped effect whose pieces
 * shrink toward half scale over maxTimeInState. After maxTimeInState the state returns to
 * FightGoNearPlayer. Exit brings back the explosive effects and re-arms contact explosion after
 * 0.15 s. When CanExitState has flagged Grabbed as next, that restore waits until Grabbed ends,
 * and with wakeUpInGrabbed the grab is ended once the stopped time runs out.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



[System.Serializable]
public class ExplosiveStoppedState : State
{
    public float maxTimeInState=5f;

 
    [CharacterFxName] public string stoppedFxName;

    public string goToNormalStateAnim = "BouncingToIdle";

    public string stoppedAnim = "Stopped";
    public string stoppedFallingAnim = "StoppedFalling";

    private AI2DController controller;
    /// <summary>
    /// Handle of the pending delayed re-arm; it is stopped on entry and on exit, so an earlier one
    /// cannot fire during a new stop.
    /// </summary>
    private Coroutine reactivateExploRun;

    private GameObject spawnedStoppedFx;
    private List<TransformAndInitialScale> allChilds;
    private EnemyExplosiveBaseState baseState;
    /// <summary>
    /// Set by CanExitState when the next state is Grabbed; Exit uses it to decide whether the
    /// restore waits.
    /// </summary>
    private bool nextStateIsGrabbed;
    private EnemyGroundGrabbed grabbedState;
    /// <summary>
    /// When set, the shrink goes on during Grabbed, and the grab is ended after maxTimeInState.
    /// </summary>
    public bool wakeUpInGrabbed;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        baseState = (EnemyExplosiveBaseState)StateMachine.GetState("Base");
        grabbedState = (EnemyGroundGrabbed)StateMachine.GetState("Grabbed");
        base.Init();
    }

    public override void Enter()
    {
        nextStateIsGrabbed = false;
        //Initialization.

        if (reactivateExploRun != null)
        {
            controller.StopCoroutine(reactivateExploRun);
        }

        if (controller.IsGrounded)
        {
            controller.AnimatorCrossFade(stoppedAnim, 0.1f);
        }
        else
        {
            controller.AnimatorCrossFade(stoppedFallingAnim, 0.1f);
        }

        baseState.DesactivateExploseOnContact();



        baseState.RemoveExplosiveFXs();

        // Scale entries are built only when an effect was spawned.
        spawnedStoppedFx = FxSpawner.SpawnFx(stoppedFxName, controller, false);
        if (spawnedStoppedFx)
        {
            allChilds = new List<TransformAndInitialScale>();
            foreach (Transform child in spawnedStoppedFx.transform.FindAllChildren())
            {
                if (child)
                {
                    allChilds.Add(new TransformAndInitialScale
                    {
                        transform = child,
                        initialScale = child.localScale
                    });
                }
            }

            // The root is added after its children, each with the local scale it had at spawn.
            allChilds.Add(new TransformAndInitialScale
            {
                transform = spawnedStoppedFx.transform,
                initialScale = spawnedStoppedFx.transform.localScale
            });
        }

        base.Enter();
    }

    public override void UpdateState()
    {
        if (timeSinceInState>maxTimeInState)
        {
            controller.AnimatorCrossFade(goToNormalStateAnim, 0.1f);
            StateMachine.TransitionTo("FightGoNearPlayer");
        }
        else
        {
            // Switches between the grounded and falling poses as grounding changes.
            if (controller.IsGrounded&&controller.IsAnimatorStateWithNameActive(stoppedFallingAnim))
            {
                controller.AnimatorCrossFade(stoppedAnim, 0.1f);
            }
            else if(!controller.IsGrounded && controller.IsAnimatorStateWithNameActive(stoppedAnim))
            {
                controller.AnimatorCrossFade(stoppedFallingAnim, 0.1f);
            }

            UpdateFxScale(timeSinceInState);
            base.UpdateState();
        }
    }

    private void UpdateFxScale(float time)
    {
        if (allChilds!=null)
        {
            foreach (TransformAndInitialScale child in allChilds)
            {
                if (child.transform)
                {
                    // Example: with maxTimeInState 5, a time of 2.5 gives 75% of the initial
                    // scale; Lerp clamps at half scale after the end.
                    child.transform.localScale = Vector3.Lerp(child.initialScale, child.initialScale * 0.5f, time / maxTimeInState);
                }
                
            }
        }
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        if (reactivateExploRun != null)
        {
            controller.StopCoroutine(reactivateExploRun);
        }

        // A grab delays the restore until Grabbed is no longer active.
        if (nextStateIsGrabbed)
        {
            controller.StartCoroutine(WaitOutOfGrabbed());
        }
        else
        {
            ReactivateNormalBehavior();
        }

        base.Exit();
    }

    private void ReactivateNormalBehavior()
    {
        reactivateExploRun = controller.StartCoroutine(ActivateExploseDelayed());

        baseState.AddExplosiveFXs();
        // The stopped effect is returned to the pool.
        PrefabPool.Release(spawnedStoppedFx);
    }

    private IEnumerator WaitOutOfGrabbed()
    {
        // The timer carries on from the time spent in this state, so the shrink resumes from the
        // same scale.
        float time = timeSinceInState;

        yield return null;
        while (StateMachine.IsStateActive("Grabbed"))
        {
            if (wakeUpInGrabbed)
            {
                UpdateFxScale(time);
                if (time > maxTimeInState)
                {
                    PrefabPool.Release(spawnedStoppedFx);
                    // The grab is ended through the grabbing controller, and the coroutine returns
                    // without calling ReactivateNormalBehavior.
                    grabbedState.attackerController.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab);

                    yield break;
                }
            }
            time += Time.deltaTime;

            yield return null;
        }

        // Reached once Grabbed is no longer active.
        ReactivateNormalBehavior();
    }

    private IEnumerator ActivateExploseDelayed()
    {
        // Contact explosion is re-armed 0.15 s after the restore starts.
        yield return new WaitForSeconds(0.15f);
        baseState.ActivateExploseOnContact();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }

    public override bool CanExitState(string tag)
    {
        // Any exit check with the Grabbed tag marks the next exit as a grab, while still returning
        // the base result.
        if (tag == "Grabbed")
        {
            nextStateIsGrabbed = true;
        }

        // A Stun cannot take over this state.
        if (tag == "Stun")
        {
            return false;
        }
        else
        {
            return base.CanExitState(tag);
        }
    }

    public class TransformAndInitialScale
    {
        public Transform transform;
        public Vector3 initialScale;

    }
}
