/*
 * Death state: on entry it plays the death animation, stops the body, sends EnemyUnspawned, spawns
 * a death effect, disables the listed colliders and drops lume if the enemy is on camera.
 * UpdateState then returns the object to PrefabPool once the death animation reaches 95% or after
 * 2.5 seconds in the state, replaying the animation if another state takes over.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

[Serializable]
public class LightDeadState : State
{
    [Header("Links")]
    public Collider2D[] toDisable;

    /// <summary>
    /// Seconds in the state after which the object is released even if the animation has not
    /// finished.
    /// </summary>
    private const float maxDeathTime = 2.5f;
    private CustomBehavior controller;

    [Header("Lume")]
    public EnemyGroundDead.LumeSpawnType lumeType = EnemyGroundDead.LumeSpawnType.Checkpoint;
    [Range(0, 1)]
    public float dropRatio = 1;
    public int minLumeOnDeath = 1;
    public int maxLumeOnDeath = 1;
    public int checkpointLumeValue = 1;
    [Range(0, 1)]
    public float powerUpLumeRatio = 0.5f;

    [Header("Other")]
    public string animToPlay = "Death";
    [FxName]
    public string overrideDeathFx;

    public override void Init()
    {
        controller = (StateMachine as CustomStateMachine).customBehavior;
        base.Init();
    }

    public override void Enter()
    {
        controller.AnimatorPlay(animToPlay);
        controller.RigidB2D.velocity = Vector2.zero;

        EventManager.SendMessage(controller.gameObject, CustomMessage.EnemyUnspawned);

        // The global enemy death effect is used when no override name is set.
        FxSpawner.SpawnFx(overrideDeathFx != string.Empty ? overrideDeathFx : GlobalGameParam.singleton.fxOnEnemyDeath,
            controller.GetPosition());

        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].enabled = false;
        }

        // Lume drops only when the death happens inside the scaled camera view.
        if (PlayerCamera.singleton.IsInCameraScaled(controller.GetPosition()))
        {
            SpawnLume();
        }

        base.Enter();

    }

    void SpawnLume()
    {
        // dropRatio is the chance of any drop; e.g. 0.25 drops on about a quarter of deaths.
        if (UnityEngine.Random.value < dropRatio)
        {
            // Integer Range excludes its upper bound, hence the +1; min 1 and max 3 give 1, 2 or 3
            // lumes.
            int totalLumeDrop = UnityEngine.Random.Range(minLumeOnDeath, maxLumeOnDeath + 1);

            for (int i = 0; i < totalLumeDrop; i++)
            {
                switch (lumeType)
                {
                    case EnemyGroundDead.LumeSpawnType.LifeAndMana:

                        // Each lume rolls on its own, so one death can mix power-up and life
                        // lumes.
                        if (UnityEngine.Random.value < powerUpLumeRatio)
                        {
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumePowerup, controller.transform.position);
                        }
                        else
                        {
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeLife, controller.transform.position);
                        }

                        break;

                    case EnemyGroundDead.LumeSpawnType.Checkpoint:

                        GameObject lumeCheckpoint = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeCheckpoint, controller.transform.position);

                        if (lumeCheckpoint)
                        {
                            CheckPointLumeOnEnable checkLumeScript = lumeCheckpoint.GetComponent<CheckPointLumeOnEnable>();
                            if (checkLumeScript != null)
                            {
                                // Each checkpoint lume gets checkpointLumeValue.
                                checkLumeScript.value = checkpointLumeValue;
                            }
                        }
                        break;
                }
            }
        }
    }

    public override void UpdateState()
    {
        // A time cap that releases the object even if the death animation never completes.
        if (timeSinceInState > maxDeathTime)
        {
            PrefabPool.Release(controller.gameObject);
            return;
        }
        else
        {
            var animatorState = controller.Animator.GetCurrentAnimatorStateInfo(0);

            if (animatorState.IsName(animToPlay))
            {
                float normalizedTime = animatorState.normalizedTime;
                float currentLegnth = animatorState.length;

                normalizedTime = (normalizedTime * currentLegnth) / currentLegnth;

                // Release happens at 95% of the death animation; the return skips the base update
                // for that object.
                if(normalizedTime >= 0.95f)
                {
                    PrefabPool.Release(controller.gameObject);
                    return;
                }
            }
            else
            {
                // Restarts the death animation whenever the animator is in any other state.
                controller.AnimatorPlay(animToPlay);
            }
        }

        base.UpdateState();
    }

    public override void Exit()
    {
        base.Exit();
    }

    /// <summary>
    /// All messages are ignored in this state.
    /// </summary>
    public override void ReceiveMessage(Enum enumValue, object value)
    {

    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(string.Empty);
    }
}
