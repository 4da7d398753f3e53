/*
 * Fades the alpha of a group of sprites while players stand inside this object's trigger. Enter
 * and exit events keep a set of controllers. Each late update runs the fade step chosen on the
 * previous update, then picks FadeIn or FadeOut according to whether the set is empty. Last, it
 * applies an alpha lerped from 1 down to MIN_ALPHA by the 0–1 fade progress.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AnimateColorByTrigger : Magic.Visual.UpdateOnVisible
{


    public SpriteRenderer[] spriteRenderers;

    public float alphaAnimationSpeed = 1;

    /// <summary>
    /// Fade progress, which FadeIn and FadeOut keep within 0–1. At 0 the sprites are fully opaque;
    /// at 1 they sit at MIN_ALPHA.
    /// </summary>
    float animTime = 0;

    const float MIN_ALPHA = 0.1f;
    System.Action animationState;

    HashSet<Custom2DController> players =
        new HashSet<Custom2DController>();

    public override void StartVisible()
    {        
        mode = eMode.LateUpdate;
        if (players == null)
            players = new HashSet<Custom2DController>();
    }

    public override void UpdateVisible()
    {
        // The step chosen on the last update runs first, so the fade reacts one frame after the
        // player set changes. The very first update has no step and leaves animTime at 0.
        if (animationState != null)
            animationState();
        if(players.Count == 0)
        {
            animationState = FadeOut;
        }
        else
            animationState = FadeIn;

        // For example, animTime 0.5 gives alpha 1 + (0.1 − 1) × 0.5 = 0.55. Only alpha is
        // replaced; each sprite keeps its RGB.
        float alpha = Mathf.Lerp(1, MIN_ALPHA, GetIntensity());
        foreach (var si in spriteRenderers)
        {
            var current = si.color;
            si.color = new Color
                    (current.r, current.g, current.b, alpha);
        }
    }


    /// <summary>
    /// With alphaAnimationSpeed 1, a full fade takes one second in either direction.
    /// </summary>
    void FadeIn()
    {
        animTime += Time.deltaTime * alphaAnimationSpeed;
        animTime = Mathf.Min(1, animTime);
    }
    void FadeOut()
    {
        animTime -= Time.deltaTime * alphaAnimationSpeed;
        animTime = Mathf.Max(0, animTime);
    }

    public void OnDisable()
    {
        base.OnDisable();
        if (players != null) players.Clear();
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {

        Custom2DController player = GetPlayerCtrl(collision);

        if (player == null) return;

        players.Add(player);

        CheckPlayersList();
    }

    /// <summary>
    /// Drops inactive or disabled controllers, rebuilding the set only when one is found. Like its
    /// caller, this runs only on enter.
    /// </summary>
    void CheckPlayersList()
    {
        bool needUpdate = false;

        foreach (var player in players)
        {
            if (!player.isActiveAndEnabled)
            {
                needUpdate = true;
                break;
            }
        }

        if (needUpdate)
        {
            HashSet<Custom2DController> newSet = new HashSet<Custom2DController>();
            foreach (var player in players)
            {
                if (player.isActiveAndEnabled)
                {
                    newSet.Add(player);
                }
            }
            players = newSet;
        }

    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        Custom2DController player = GetPlayerCtrl(collision);
        if (player != null)
        {
            players.Remove(player);
        }
    }


    float GetIntensity()
    {
        return animTime;
    }

    /// <summary>
    /// Resolves a collider to the controller on its attached rigidbody, or returns null when either
    /// is missing.
    /// </summary>
    static Custom2DController GetPlayerCtrl(Collider2D c)
    {
        Rigidbody2D rb = c.attachedRigidbody;
        if (rb == null) return null;

        return rb.GetComponent<Custom2DController>();
    }
}
