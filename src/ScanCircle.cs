/*
 * A pooled scan circle that grows, dissolves and returns itself to the pool. OnInstantiate resets
 * scale and timers and starts a fade-in. Update scales from minScale to maxScale over
 * timeToScaleUp, then swaps to a fade-out that ends in PrefabPool.Release. Colliders hit during
 * the scan that are on scanMask and carry neededTag get an FSM event and have their Scannable
 * shown or hidden.
 */
using static PrefabPool;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic;
using Magic.Helpers;


public class ScanCircle : MonoBehaviour, PrefabPool.IPooled
{
    [HeaderAttribute("Scan")]
    public string eventToSend = "Scan";
    public LayerMask scanMask;
    public string neededTag = "ScanPower";
    public MeshRenderer meshRenderer;

    [HeaderAttribute("Scale")]
    public float maxScale = 10;
    public float minScale = 1;
    public float timeToScaleUp = 2;

    [HeaderAttribute("FadeOut")]
    public float fadeOutTime = 1;
    public float fadeInTime = 1;
    public string shaderParamName = "_ForceDissolve";
    public float minFadeValue = -1;
    public float maxFadeValue = 1;
    private bool fadeOut;
    private float time;

    private Coroutine fadeRun;
    private int shaderId;

    public void Awake()
    {
        // The property id is cached once and reused by both fade loops.
        shaderId = Shader.PropertyToID(shaderParamName);
    }

    public void OnInstantiate()
    {
        transform.localScale = Vector3.one * minScale;
        fadeOut = false;
        time = 0;
        // Pooled instances are reused, so a fade left from the previous use is stopped first.
        if (fadeRun != null)
        {
            StopCoroutine(fadeRun);
            fadeRun = null;
        }
        fadeRun = StartCoroutine(FadeIn());
    }

    public void OnRelease()
    {
    }

    // Update is called once per frame
    public void Update()
    {
        if (!fadeOut)
        {
            time += Time.deltaTime;
            // Vector3.Lerp clamps t to 1; with scales 1 to 10 over 2 s, at 1 s the scale is 5.5.
            transform.localScale = Vector3.Lerp(Vector3.one * minScale, Vector3.one * maxScale, time / timeToScaleUp);
            if (time >= timeToScaleUp)
            {
                // The flag makes this branch run once per use, until OnInstantiate resets it.
                fadeOut = true;
                if (fadeRun != null)
                {
                    StopCoroutine(fadeRun);
                    fadeRun = null;
                }
                fadeRun = StartCoroutine(FadeOut());
            }
        }
    }

    IEnumerator FadeIn()
    {
        float fadeTime = 0;
        while (fadeTime < fadeInTime)
        {
            fadeTime += Time.deltaTime;
            if (meshRenderer && meshRenderer.material)
            {
                // Drives the dissolve value from minFadeValue to maxFadeValue; with the defaults,
                // at half of fadeInTime it is 0.
                float v = Mathf.Lerp(minFadeValue, maxFadeValue, fadeTime / fadeInTime);
                meshRenderer.material.SetFloat(shaderId, v);
            }
            yield return null;
        }
    }

    IEnumerator FadeOut()
    {
        float fadeTime = 0;
        while (fadeTime < fadeOutTime)
        {
            fadeTime += Time.deltaTime;
            if (meshRenderer && meshRenderer.material)
            {
                // Same as the fade-in but reversed, from maxFadeValue back to minFadeValue.
                float v = Mathf.Lerp(maxFadeValue, minFadeValue, fadeTime / fadeOutTime);
                meshRenderer.material.SetFloat(shaderId, v);
            }

            yield return null;
        }

        // Release happens only after the fade-out loop ends.
        PrefabPool.Release(gameObject);
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        // Same layer-bit test as a LayerMask contains check: passes only if the collider's layer
        // bit is set in scanMask.
        if (1 << col.gameObject.layer == (scanMask.value & 1 << col.gameObject.layer))
        {
            if (col.CompareTag(neededTag))
            {
                var fsm = col.GetComponentInParent<PlayMakerFSM>();
                if (fsm) fsm.SendEvent(eventToSend);

                var scannable = col.GetComponentInParent<Scannable>();
                if (scannable)
                {
                    // Each Scannable's hideWhenReceivingScan decides whether the scan reveals or
                    // hides it.
                    if (!scannable.hideWhenReceivingScan)
                    {
                        scannable.Show();
                    }
                    else
                    {
                        scannable.Hide();
                    }
                }
            }
        }
    }
}
