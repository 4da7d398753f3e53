/*
 * Fades a set of renderers between a hidden and a shown shader value, and switches related
 * behaviours, objects, colliders, damage reception and the animation sound target to match. Show
 * and Hide flip the private hiden flag and restart a single fade coroutine held in fadeR. That
 * coroutine lerps the shader float each frame through SetMatToValue, while the method applies the
 * on-show or on-hide lists. When a fade finishes, an optional WaitAndAction coroutine held in
 * afterActionR calls the opposite method after a delay, so the object can cycle between states on
 * its own. Awake must run before any fade because the shader property id is resolved there.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Visual;
using UnityEngine;
using Magic.Helpers;

public class Scannable : MonoBehaviour
{
    [Header("Links")]
    public FightComponent lightFight;
    public Custom2DController controller;
    public Frieze frieze;
    public Magic.Visual.MeshCreator_SnakeFreize snakefrieze;
    public MeshRenderer[] otherMeshRenderers;
    public SpriteRenderer[] otherSpriteRenderers;
    

    [Header("WhenToShowHide")]
    public bool hideWhenReceivingScan;
    public bool autoHideAfterShow;
    public bool autoShowAfterHide;

    [Header("Fade")] 
    public float fadeShowTime = 1;
    public float fadeHideTime = 1;
    /// <summary>
    /// These two values are the ends of every fade. With the defaults of -1 and 1, the shader float
    /// is 0 halfway through a fade.
    /// </summary>
    public float hideValue = -1;
    public float showValue = 1;
    public string shaderParamName = "_Dissolver";
    public float autoHideAfterShowDelay = 3;
    public float autoShowAfterHideDelay = 3;
    /// <summary>
    /// When true, Hide turns damage reception off on the controller's Fight and on lightFight, and
    /// Show turns it back on.
    /// </summary>
    public bool notTouchableWhenHiden = true; //desactive on Show

    [Header("OnStart")] 
    public bool startHiden = true;
    
    [Header("Additionnal actions")] 
    public Behaviour[] toEnableOnShow;
    public Behaviour[] toDisableOnShow;
    
    public Behaviour[] toEnableOnHide;
    public Behaviour[] toDisableOnHide;

    public GameObject[] toActivateOnShow;
    public GameObject[] toDesactivateOnShow;
    
    public GameObject[] toActivateOnHide;
    public GameObject[] toDesactivateOnHide;

    [Header("Sounds actions")] 
    public AnimationEventsHandler animationEventsHandler;
    public GameObject hiddenSoundReceiver;

    /// <summary>
    /// Resolved once in Awake from shaderParamName. Changing the name afterwards does not update
    /// it.
    /// </summary>
    private int shaderId;
    
    public void Awake() => shaderId = Shader.PropertyToID(shaderParamName);

    private Coroutine fadeR;
    private Coroutine afterActionR;
    
    /// <summary>
    /// Starts false, so the first Hide always goes through and Show does nothing until something
    /// has hidden the object.
    /// </summary>
    private bool hiden;

    /// <summary>
    /// Re-enabling an object that is already hidden snaps the materials straight to hideValue with
    /// no fade. On a first enable, Hide is scheduled 0.5 s later instead of being called at once.
    /// </summary>
    private void OnEnable()
    {
        if (startHiden)
        {
            if (hiden) SetMatToValue(hideValue);
            else MagicUtility.RunAfter(this, () => Hide(), 0.5f);
        }
    }

    /// <summary>
    /// fadeTime can pass fadeShowTime on the last frame, but Mathf.Lerp clamps the ratio, so the
    /// final value is exactly showValue. With the defaults and 0.4 s frames, the values set are
    /// -0.2, 0.6, then 1. If fadeShowTime is 0 or less, no value is set at all.
    /// </summary>
    private IEnumerator FadeShow()
    {
        float fadeTime = 0;

        while (fadeTime < fadeShowTime)
        {
            fadeTime += Time.deltaTime;

            float value = Mathf.Lerp(hideValue, showValue, fadeTime/fadeShowTime);
            
            SetMatToValue(value);

            yield return null;
        }

        if (autoHideAfterShow)
        {
            // Stopping the previous timer first keeps at most one auto-action pending.
            if (afterActionR != null)
            {
                StopCoroutine(afterActionR);
                afterActionR = null;
            }

            afterActionR = StartCoroutine(WaitAndAction(autoHideAfterShowDelay, true));
        }
        // Clearing the handle marks that no fade is running, so the next Show or Hide has nothing
        // to stop.
        fadeR = null;
    }
    
    private IEnumerator FadeHide()
    {
        float fadeTime = 0;

        while (fadeTime < fadeHideTime)
        {
            fadeTime += Time.deltaTime;

            float value = Mathf.Lerp(showValue, hideValue, fadeTime/fadeHideTime);
            
            SetMatToValue(value);

            yield return null;
        }

        if (autoShowAfterHide)
        {
            if (afterActionR != null)
            {
                StopCoroutine(afterActionR);
                afterActionR = null;
            }

            afterActionR = StartCoroutine(WaitAndAction(autoShowAfterHideDelay, false));
        }
        fadeR = null;
    }

    /// <summary>
    /// Writes the same float to every reachable renderer and skips null entries. Reading .material
    /// makes Unity give each renderer its own material instance, so renderers elsewhere that share
    /// the asset keep their value.
    /// </summary>
    private void SetMatToValue(float value)
    {
        if(controller && controller.customAnimator && controller.customAnimator.MeshRenderer && controller.customAnimator.MeshRenderer.material) controller.customAnimator.MeshRenderer.material.SetFloat(shaderId, value);
        if (frieze)
        {
            var l = frieze.GetMeshRenders();
            if (l != null) for (int i = 0; i < l.Count; i++)
            {
                if(l[i]) l[i].material.SetFloat(shaderId, value);
            }
        }
        if (snakefrieze)
        {
            var l = snakefrieze.GetMeshRenders();
            for (int i = 0; i < l.Length; i++)
            {
                if(l[i]) l[i].material.SetFloat(shaderId, value);
            }
        }
        if(otherMeshRenderers!=null && otherMeshRenderers.CountCustom() > 0) for (int i = 0; i < otherMeshRenderers.Length; i++)
        {
            if(otherMeshRenderers[i]) otherMeshRenderers[i].material.SetFloat(shaderId, value);
        }
        if(otherSpriteRenderers!=null && otherSpriteRenderers.CountCustom() > 0) for (int i = 0; i < otherSpriteRenderers.Length; i++)
        {
            if(otherSpriteRenderers[i]) otherSpriteRenderers[i].material.SetFloat(shaderId, value);
        }
    }

    /// <summary>
    /// The delayed call goes through the normal Show or Hide guards, so it only fades if the state
    /// still allows it.
    /// </summary>
    private IEnumerator WaitAndAction(float time, bool hide)
    {
        yield return new WaitForSeconds(time);
        if (hide) Hide();
        else Show();
    }

    /// <summary>
    /// The new fade always lerps from hideValue, so a Show that interrupts a half-finished hide
    /// fade makes the value jump back to hideValue before rising.
    /// </summary>
    public void Show()
    {
        if (hiden)
        {
            hiden = false;
            
            if(fadeR != null) 
            {
                StopCoroutine(fadeR); 
                fadeR = null;
            }
            fadeR = StartCoroutine(FadeShow());

            EnableThis(toEnableOnShow, true);
            EnableThis(toDisableOnShow, false);
            
            EnableThis(toActivateOnShow, true);
            EnableThis(toDesactivateOnShow, false);

            // Puts back the sound receiver saved by Hide. Before any Hide, lastAudioReceiver is
            // null and this step is skipped.
            if (animationEventsHandler && lastAudioReceiver) animationEventsHandler.eventSound = lastAudioReceiver;

            if (notTouchableWhenHiden)
            {
                if (controller) controller.Fight.SetCanReceiveDamages(true);
                if (lightFight) lightFight.SetCanReceiveDamages(true);
            }

            if (frieze) frieze.ColliderIs(true);
            if (snakefrieze) snakefrieze.ColliderIs(true);
            
        } 
        else if (autoHideAfterShow && afterActionR != null)
        {
            // When the object is already shown and an auto-hide is pending, the delay restarts
            // from the full value. Repeated Show calls therefore keep postponing the auto-hide.
            StopCoroutine(afterActionR);
            afterActionR = null;

            afterActionR = StartCoroutine(WaitAndAction(autoHideAfterShowDelay, true));
        }
    }
    /// <summary>
    /// Mirrors Show. It only acts when the object is shown, and the new fade always starts from
    /// showValue.
    /// </summary>
    public void Hide()
    {
        if (!hiden)
        {
            hiden = true;
            
            if(fadeR != null) 
            {
                StopCoroutine(fadeR);
                fadeR = null;
            }
            fadeR = StartCoroutine(FadeHide());

            EnableThis(toEnableOnHide, true);
            EnableThis(toDisableOnHide, false);
            
            EnableThis(toActivateOnHide, true);
            EnableThis(toDesactivateOnHide, false);
            if (animationEventsHandler)
            {
                // Saves the current receiver so Show can restore it, and routes animation sounds
                // to hiddenSoundReceiver while hidden.
                lastAudioReceiver = animationEventsHandler.eventSound;
                animationEventsHandler.eventSound = hiddenSoundReceiver.transform;
            }

            
            if (notTouchableWhenHiden)
            {
                if (controller) controller.Fight.SetCanReceiveDamages(false);
                if (lightFight) lightFight.SetCanReceiveDamages(false);
            }
            
            if (frieze) frieze.ColliderIs(false);
            if (snakefrieze) snakefrieze.ColliderIs(false);
        }
        else if (autoShowAfterHide && afterActionR != null)
        {
            StopCoroutine(afterActionR);
            afterActionR = null;

            afterActionR = StartCoroutine(WaitAndAction(autoShowAfterHideDelay, false));
        }
    }

    /// <summary>
    /// A null array is a no-op, and destroyed or empty entries are skipped.
    /// </summary>
    void EnableThis(Behaviour[] toEn, bool enable)
    {
        if(toEn == null) return;
        
        for (int i = 0; i < toEn.Length; i++)
        {
            if (toEn[i]) toEn[i].enabled = enable;
        }
    }
    
    /// <summary>
    /// The same rules as the Behaviour overload, applied through SetActive.
    /// </summary>
    void EnableThis(GameObject[] toEn, bool enable)
    {
        if(toEn == null) return;
        
        for (int i = 0; i < toEn.Length; i++)
        {
            if (toEn[i]) toEn[i].SetActive(enable);
        }
    }

    private Transform lastAudioReceiver;
}
