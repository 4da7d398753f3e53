/*
 * Tints a group of sprites by how close tracked players are to this sphere. A trigger circle,
 * sized to main plus blend, collects players when they enter and drops them when they leave. Each
 * update takes the highest inherited GetIntensityAt value among them and uses it to pick a
 * gradient colour. That colour goes to SpriteRenderer.color, or, when colorPropertieMat names a
 * shader property, to that material property, where a pulse curve and the intensity itself also
 * scale it.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Visual;

[RequireComponent(typeof(CircleCollider2D))]
public class AnimateColorByDistance : SettingSphere {


    public Gradient gradient;
    public SpriteRenderer[] spriteRenderers;

    /// <summary>
    /// Multiplies every gradient colour. On the sprite path this includes alpha, so values above 1
    /// push components past the 0–1 range.
    /// </summary>
    public float hdr = 1;     

    public float alphaAnimationSpeed = 1;

    /// <summary>
    /// Leave this empty to tint SpriteRenderer.color; set a shader property name to write the
    /// colour to each sprite's material instead.
    /// </summary>
    public string colorPropertieMat = string.Empty;

    int colorIdMat = 0;


    public float pulseSpeed = 1;
    public AnimationCurve pulsingAnim;
    public bool isSandMonkOnly = false;

    /// <summary>
    /// Reset to zero at the start of each update and then raised to the strongest player's
    /// intensity, so it stays 0 when nobody is inside.
    /// </summary>
    float currentFrameMaxIntensity = 0;
    /// <summary>
    /// Time for pulsingAnim, advanced by pulseSpeed. Only the material path and OnDisable read it.
    /// </summary>
    float animTime = 0;

    /// <summary>
    /// A set, so repeated enter events for one controller do not add it twice.
    /// </summary>
    HashSet<Custom2DController> players = new HashSet<Custom2DController>();

    public override  void StartVisible()
    {
        base.StartVisible();

        var collider = GetComponent<CircleCollider2D>();
        // The trigger is centred on the object and covers main plus blend, so players are
        // collected across that whole radius.
        collider.radius = main + blend;
        collider.offset = Vector2.zero;
        collider.isTrigger = true;
      


        // Switches the inherited update mode to LateUpdate.
        mode = eMode.LateUpdate;
        // An empty property name maps to a zero ID. A zero ID is treated below as the sprite
        // colour mode.
        colorIdMat = string.IsNullOrEmpty(colorPropertieMat) ? 0 : Shader.PropertyToID(colorPropertieMat);

        if (players == null)
            players = new HashSet<Custom2DController>();
    }

    public override void UpdateVisible()
    {
        currentFrameMaxIntensity = 0;

        if (players.Count == 0)
        {

            Color c = gradient.Evaluate(0);
            if (colorIdMat != 0)
            {
                for (int s = 0; s < spriteRenderers.Length; ++s)
                {
                    if (spriteRenderers[s] && spriteRenderers[s].material)
                    {
                        spriteRenderers[s].material.SetColor(colorIdMat, c);
                    }
                }
            }
            else
            {
                foreach (SpriteRenderer si in spriteRenderers)
                {
                    si.color = c;
                }
            }
         
        }
        foreach (var player in players)
        {
            // The strongest player wins. For example, players at intensities 0.3 and 0.8 give 0.8.
            currentFrameMaxIntensity = Mathf.Max(currentFrameMaxIntensity, GetIntensityAt(player.GetPosition()));
        }

        animTime += Time.deltaTime * pulseSpeed;

        if (colorIdMat == 0)
        {
            // Sprite path: the gradient colour at the intensity, times hdr, with no pulse.
            Color c = gradient.Evaluate(currentFrameMaxIntensity) * hdr;
            foreach (SpriteRenderer si in spriteRenderers)
            {
                si.color = c;
            }
        }
        else
        {
            foreach (SpriteRenderer si in spriteRenderers)
            {
                // Material path: the pulse (clamped at 0) times the gradient colour times the
                // intensity times hdr, so the colour goes black as intensity reaches 0. For
                // example, pulse 0.5, intensity 0.4 and hdr 2 give the gradient colour times 0.4.
                Color c = Mathf.Max(0, pulsingAnim.Evaluate(animTime))
                            * gradient.Evaluate(currentFrameMaxIntensity) * currentFrameMaxIntensity
                            * (hdr);
                // Alpha is forced to 1, so the scaling dims only RGB.
                si.material.SetColor(colorIdMat, new Color(c.r, c.g, c.b, 1));
            }
        }

    }

    /// <summary>
    /// Empties the player set so that a re-enabled sphere starts with nobody inside. It then writes
    /// the rest colour (pulse times gradient start times hdr) to each renderer that still has a
    /// material.
    /// </summary>
    public void OnDisable()
    {
        base.OnDisable();
        if (players != null) players.Clear();
        for (int s = 0; s < spriteRenderers.Length; ++s)
        {
            if (spriteRenderers[s] && spriteRenderers[s].material)
            {
                spriteRenderers[s].material.SetColor(colorIdMat, 
                    Mathf.Max(0, pulsingAnim.Evaluate(animTime)) * gradient.Evaluate(0)
                    * hdr);
            }
        }
    }

    public void OnDestroy()
    {
        base.OnDestroy();
        CircleCollider2D c = GetComponent<CircleCollider2D>();
        if (c)
        {
            c.hideFlags = HideFlags.None;
        }
    }
    /// <summary>
    /// Adds the controller of the entering body. With isSandMonkOnly set, only SandMonk-type
    /// players are kept. Pruning then runs.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D collision)
    {

        Custom2DController player = GetPlayerCtrl(collision);

        if (player == null) return;
        if (isSandMonkOnly)
        {
            if(player.IsPlayerPrefabType(PlayerPrefabType.SandMonk))
            {
                players.Add(player);
            }
        }
        else
            players.Add(player);

        CheckPlayersList();
    }

    /// <summary>
    /// Drops controllers that are no longer active and enabled. This runs only on enter, so a
    /// controller deactivated while inside stays in the set until the next enter or exit.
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

        if(needUpdate)
        {
            // Builds a new set instead of removing items from the one being enumerated, and
            // allocates only when at least one stale controller was found.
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

    /// <summary>
    /// Resolves a collider to the controller on its attached rigidbody. Colliders without a
    /// rigidbody, or rigidbodies without the controller, give null and are ignored.
    /// </summary>
    Custom2DController GetPlayerCtrl(Collider2D c)
    {
        Rigidbody2D rb = c.attachedRigidbody;
        if (rb == null) return null;

        return rb.GetComponent<Custom2DController>();
    }
}
