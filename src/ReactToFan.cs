/*
 * Freezes or dims an object hit by a fan for a while, then restores it. Trigger runs
 * EffectiveTrigger, which sends an FSM event, spawns fx, switches a shader preset, turns attacks
 * off and optionally freezes the controller into Puppet, then reverses all of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

public class ReactToFan : MonoBehaviour
{
    [HeaderAttribute("Links")]
    public Custom2DController controller;
    public PixelShaderPresets presets;
    public Animation anim;
    [Magic.Helpers.FxName]
    public string fxToSpawn;
    public string animOn;
    public string animOff;
    public bool freeze = false;

    [HeaderAttribute("FSM")]
    public PlayMakerFSM fsm;
    public string eventToSend;

    [HeaderAttribute("To Do")]
    public string presetToApplyName = "LavaToStoneFreeze";
    public float returnToNormalTime = 3f;
    float nextReturn;
    Coroutine run;
    Coroutine shaderFadeRun;

    public void OnEnable()
    {
        if(anim) anim.Play(animOn);
    }

    public void Trigger()
    {
        nextReturn = returnToNormalTime;
        // Because GlobalGameplayManager.singleton owns the coroutine, disabling this object does
        // not stop it; a call while it runs only resets the timer.
        if(run == null) run = GlobalGameplayManager.singleton.StartCoroutine(EffectiveTrigger());
    }

    IEnumerator EffectiveTrigger()
    {
        if (fsm) fsm.SendEvent(eventToSend);
        if (controller)
        {
            FxSpawner.SpawnFx(fxToSpawn, controller, true);
        }
        else
        {
            FxSpawner.SpawnFx(fxToSpawn, presets.transform.position, new Quaternion(), true);
        }


        presets.ApplyChange(presetToApplyName);
        if(anim) anim.Play(animOff);
        if (controller) controller.Fight.AttackColliderOffEvenAlwaysOn();

        if(freeze && controller)
        {
            controller.SetAnimatorSpeed(0);
            controller.Frozen = true;
            controller.stateMachine.TransitionTo("Puppet");
        }

        // Any earlier preset blend is stopped before the new 0 to 1 blend starts, so two blends
        // don't drive the same value.
        if(shaderFadeRun != null) presets.StopCoroutine(shaderFadeRun);
        shaderFadeRun = presets.BlendPresetValueDuringTime(presetToApplyName, 1, 0, 1);

        // Counts down each frame, so re-triggering extends the effect: with 3 s and a new Trigger
        // at 2 s, it ends about 5 s after the first.
        while(nextReturn > 0)
        {
            nextReturn -= Time.deltaTime;
            yield return null;
        }

        if (anim) anim.Play(animOn);
        if (controller) controller.Fight.AttackColliderOn();

        if (shaderFadeRun != null) presets.StopCoroutine(shaderFadeRun);
        if (freeze && controller)
        {
            controller.Frozen = false;
            controller.SetAnimatorSpeed(1f);
            // A dead controller is unfrozen but left out of NormalMovement.
            if(!controller.IsDead) controller.stateMachine.TransitionTo("NormalMovement");
        }
        shaderFadeRun = presets.BlendPresetValueDuringTime(presetToApplyName, 1, 1, 0);

        // Clearing run lets the next Trigger start a fresh cycle.
        run = null;
    }

}
