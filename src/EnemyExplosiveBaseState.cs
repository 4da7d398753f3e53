/*
 * An enemy state that arms an explosive body once it is running. On the first UpdateState after
 * each Enter, InitExplo hooks the controller's strong-stun, unspawn, death and hit events and the
 * Thrown state's entry event. It then starts a delayed coroutine that shows the wick effect and
 * glow and makes contact with exploseOnContact trigger Explose. Strong stun and unspawn strip the
 * effects and disarm contact. Leaving strong stun restores both. Hits send the enemy to Stopped
 * and throws send it to Bouncing, unless the enemy is dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class EnemyExplosiveBaseState : State
{
    public GameObject glowFeedBack;
    public Animator explosiveObjectAnimator;
    /// <summary>
    /// While armed, its StartCollidingEvent is subscribed to Explose, so any contact it reports
    /// detonates the enemy.
    /// </summary>
    public CollidingEnumerator exploseOnContact;

    public bool exploseOnDeath;
    public bool goStoppedOnHit;
    public bool goBouncingOnThrown;
    
    [Header("Fxs")]
    [CharacterFxName]
    public string wickFxName;

    private AI2DController controller;
    private GameObject spawnedWickFx;

    /// <summary>
    /// Mirrors whether Explose is subscribed to exploseOnContact, so arming and disarming each
    /// subscribe or unsubscribe at most once.
    /// </summary>
    private bool currentlyExploseOnContact;

    private EnemyGroundThrown thrown;

    Coroutine activeDelay;

    bool init = false;

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        // InitExplo subscribes to this state's OnEnterThrown, so Init must have run before the
        // first UpdateState.
        thrown = (EnemyGroundThrown) StateMachine.GetState("Thrown");

        spawnedWickFx = null;
        base.Init();
    }

    public override void Enter()
    {
        // Clearing the flag makes the next UpdateState redo the event wiring and restart the
        // arming delay for this entry.
        init = false;
        base.Enter();
    }

    void InitExplo()
    {
        if (init)
            return;
        init = true;
        // Each handler is removed before it is added, so re-entering the state never stacks a
        // second copy; removing an absent handler does nothing.
        controller.OnEnterStrongStun -= RemoveFxAndExploseOnContact;
        controller.OnExitStrongStun -= AddFxAndExploseOnContact;
        
        controller.OnEnterStrongStun += RemoveFxAndExploseOnContact;
        controller.OnExitStrongStun += AddFxAndExploseOnContact;

        controller.OnUnspawn -= RemoveFxAndExploseOnContact;
        controller.OnUnspawn += RemoveFxAndExploseOnContact;

        controller.OnDeathEvent -= Explose;
        controller.OnDeathEvent += Explose;
        controller.OnReceiveHit -= GoToStopped;
        controller.OnReceiveHit += GoToStopped;
        thrown.OnEnterThrown -= GoToBouncing;
        thrown.OnEnterThrown += GoToBouncing;

        spawnedWickFx = null;

        if (activeDelay != null)
        {
            controller.StopCoroutine(activeDelay);
            activeDelay = null;
        }
        // The coroutine is hosted by the controller, so it keeps running on the controller's
        // object rather than on this state.
        controller.StartCoroutine(ActivateExploseDelayed());

        explosiveObjectAnimator.enabled = true;
    }

    public override void UpdateState()
    {
        InitExplo();

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
        // Turns the layer index into a one-bit mask, e.g. layer 8 gives 256.
        int layerGround = (1 << controller.groundLayer);

        if (controller.handleSlopes)
            controller.HandleGravity(layerGround);

        // Alignment strength is 3 when an AnimationEventHandler exists and reports that movement
        // overrides forces, otherwise 1.
        if (controller.alignToGround)
            Custom2DController.AlignToGround(controller,
                controller.AnimationEventHandler && controller.AnimationEventHandler.OverrideForcesWithMovement() ? 3f : 1f);

        controller.StickOnMovingPlatform();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    public void GoToBouncing()
    {
        if(!controller.IsDead)
            controller.stateMachine.TransitionTo("Bouncing");
    }

    public void GoToStopped()
    {
        if (!controller.IsDead)
            controller.stateMachine.TransitionTo("Stopped");
    }

    public void ActivateExploseOnContact()
    {
        // The Unity object check skips a missing collider, and the flag prevents subscribing
        // twice.
        if (exploseOnContact && !currentlyExploseOnContact)
        {
            currentlyExploseOnContact = true;
            exploseOnContact.StartCollidingEvent += Explose;
        }
    }

    IEnumerator ActivateExploseDelayed()
    {
        // Waits half a second, then polls once per frame until the custom animator is initialised.
        yield return new WaitForSeconds(0.5f);
        while (!controller.customAnimator.initDone)
        {
            yield return null;
        }
        // Arming is skipped if the state was left during the wait or if Stopped became active
        // meanwhile.
        if (isActive && !StateMachine.IsStateActive("Stopped"))
        {
            AddExplosiveFXs();
            ActivateExploseOnContact();
        }
    }

    public void DesactivateExploseOnContact()
    {
        if (exploseOnContact && currentlyExploseOnContact)
        {
            currentlyExploseOnContact = false;
            exploseOnContact.StartCollidingEvent -= Explose;
        }
    }

    /// <summary>
    /// Overload with an object argument, matching the event signatures it is subscribed to; the
    /// argument is ignored.
    /// </summary>
    public void Explose(object obj)
    {
        Explose();
    }

    public void Explose()
    {
        // A stunned enemy does not explode unless it is already dead; otherwise the effects are
        // removed before the explosion animations and Death run.
        if (!StateMachine.IsStateActive("Stun") || controller.IsDead)
        {
            RemoveExplosiveFXs();

            explosiveObjectAnimator.Play("Explosion");
            controller.AnimatorCrossFade("Explosion");
            controller.Death();
        }
    }

    public void RemoveFxAndExploseOnContact()
    {
        RemoveExplosiveFXs();
        DesactivateExploseOnContact();
    }

    public void RemoveExplosiveFXs()
    {
        // Returns the wick effect to the pool and drops the reference, so the next AddExplosiveFXs
        // spawns a fresh one.
        if (spawnedWickFx)
        {
            PrefabPool.Release(spawnedWickFx);
            spawnedWickFx = null;
        }
        if (glowFeedBack)
            glowFeedBack.SetActive(false);
    }

    public void AddFxAndExploseOnContact()
    {
        AddExplosiveFXs();
        ActivateExploseOnContact();
    }

    public void AddExplosiveFXs()
    {
        // A dead enemy gets no effects.
        if (controller.IsDead)
            return;
        // Spawns only when there is no wick effect or the current one is inactive in the
        // hierarchy, avoiding duplicates.
        if (!spawnedWickFx || !spawnedWickFx.activeInHierarchy)
        {
            // Both "None" and an empty name mean no wick effect.
            if (wickFxName != "None" && wickFxName != string.Empty)
                spawnedWickFx = FxSpawner.SpawnFx(wickFxName, controller);
        }
        if (glowFeedBack)
            glowFeedBack.SetActive(true);
    }
}
