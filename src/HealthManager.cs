/*
 * Tracks a character's life on top of HealthManagerGeneric and drives its feedback: a floating
 * life bar for non-player characters, and a flashing low-life effect on player characters and
 * their UI portrait. Damage and heal calls clamp life between minLife and maxLife and trigger the
 * controller's Death at zero. In online play, damage is applied by the client that owns the
 * controller, or by the master client for controller-less objects. Every CurrentLife write runs
 * OnLifeChanged, which updates the bar; Update then animates the bar fade and the trailing bar,
 * and re-evaluates the low-life state each frame.
 */
using System;
using Spine;
using Spine.Unity;
using Rewired;
using UnityEngine;
using Magic.Helpers;
using VelveTec;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Event = UnityEngine.Event;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class HealthManager : HealthManagerGeneric
{
    [Header("Link")]
    public CustomBehavior controller;

    /// <summary>
    /// Base value that ComputeMaxHealth scales, captured in Awake.
    /// </summary>
    private float initialMaxLife;

    private bool invincible;

    private bool lowLife;

    private Coroutine lowLifeRun;

    private Coroutine lowLifeRun_Portrait;

    /// <summary>
    /// Ratio seen on the previous Update, used to detect a change and restart the flash with new
    /// timings.
    /// </summary>
    private float lastLifeRatio;

    private bool lastHidenStatus;


    /// <summary>
    /// One percent of the missing life: max 100 and current 40 give 0.6.
    /// </summary>
    public float GetHealVal()
    {
        return (this.maxLife - this.CurrentLife) * 0.01f;
    }

    public override float CurrentLife
    {
        get
        {
            return this.currentLife;
        }
        set
        {
            // Any real change on a player-controlled character shows the player's info UI;
            // OnLifeChanged runs even when the value is unchanged.
            if (this.controller && this.controller.GetIsPlayerOrControlled() && value != this.currentLife)
            {
                PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(true, false);
            }
            this.currentLife = value;
            this.OnLifeChanged();
        }
    }
    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Seconds left before the life bar is hidden; the last lifeBarFadeOutTime of it is a fade.
    /// </summary>
    private float nextHideBar;

    /// <summary>
    /// Seconds left in the one-second window during which the trailing bar catches up.
    /// </summary>
    private float nextChangeLifeBarScale;

    /// <summary>
    /// Width of the trailing bar when the last change started; this is the lerp's start point.
    /// </summary>
    private float initialScaleLife;

    private GameObject currentLifeBar;

    private Renderer currentLifeBarRend;

    private CanvasGroup lifeBarCanvasGroup;

    [Header("Multiplayers")]
    public float twoPlayersLifeFactor = 1;
    public float threePlayersLifeFactor = 1;
    public float fourPlayersLifeFactor = 1;

    [Header("LifeBar")]
    public bool lifeBar = true;

    public void Awake()
    {
        if (!this.controller)
        {
            this.controller = this.transform.GetComponentInChildren<CustomBehavior>();
        }

        // Runs before the base Start fills life to max. That fill goes through the setter, but the
        // ratio is 1, so OnLifeChanged leaves the bar hidden.
        SpawLifeBarIcon();
        
        if (this.lifeBarCanvasGroup)
        {
            this.lifeBarCanvasGroup.alpha = 0;
        }

        initialMaxLife = maxLife;
    }

    private void Update()
    {
        // A changed ratio restarts the flash so its timings follow the new ratio.
        if (this.lastLifeRatio != this.CurrentLifeRatio)
        {
            this.LowLifeUpdate(true);
        }
        else
        {
            this.LowLifeUpdate(false);
        }

        this.lastLifeRatio = this.CurrentLifeRatio;

        this.UpdateLifeBar();
    }

    public override float GetDamageMultiplier()
    {
        if (this.controller)
        {
            return this.controller.GetReceiveDamageMultiplier();
        }
        return 1f;
    }

    public override bool EffectiveApplyDamage(float damageValue, GameObject attacker)
    {
        // An invincible character absorbs the hit and is reported as still alive.
        if (this.invincible)
        {
            return true;
        }

        if (PlayerNetSpawner.isOnline)
        {
            // Online, controller-less objects take damage only on the master client, and
            // controlled ones only on the client that owns their PhotonView. Other clients return
            // true without changing life.
            if (!controller)
            {
                if (!PhotonNetwork.isMasterClient)
                {
                    return true;
                }
            }
            else if (controller.MyPhotonView != null && !controller.MyPhotonView.isMine)
            {
                return true;
            }
        }
            
        damageValue *= GetDamageMultiplier();

        if (this.controller)
        {
            // Returns false (dead) without further change when the character is already dead at
            // zero life.
            if ((this.controller.IsDead && this.CurrentLife <= 0f))
            {
                return false;
            }

            // Example: life 30, damage 20 and multiplier 2 give 30 - 40, clamped to minLife 0, so
            // Death(attacker) runs and false is returned. A negative damage value raises life,
            // capped at maxLife.
            this.CurrentLife = Mathf.Clamp(this.CurrentLife - damageValue, this.minLife, this.maxLife);
            if (this.controller && this.CurrentLife <= 0f)
            {
                this.controller.Death(attacker);
                return false;
            }
        }
        else
        {
            this.CurrentLife = Mathf.Clamp(this.CurrentLife - damageValue, this.minLife, this.maxLife);
        }

        return true;
    }

    public override void EffectiveApplyHeal(float healValue)
    {
        // Dead characters are not healed, and non-positive values are ignored.
        if (this.controller)
        {
            if (!this.controller.IsDead)
            {
                if (healValue > 0f)
                {
                    this.CurrentLife = Mathf.Clamp(this.CurrentLife + healValue, this.minLife, this.maxLife);
                }
            }
        }
        else if (healValue > 0f)
        {
            this.CurrentLife = Mathf.Clamp(this.CurrentLife + healValue, this.minLife, this.maxLife);
        }
    }

    public override void SetLifeTo(float v)
    {
        base.SetLifeTo(v);
        // Setting life to zero this way kills a living controller, with no attacker.
        if (this.controller && !this.controller.IsDead && this.CurrentLife <= 0f)
        {
            this.controller.Death(null);
        }
    }

    public void SetLifeRatioTo(float v)
    {
        // The ratio is clamped to 0..1 first: 0.5 with maxLife 200 sets life to 100.
        this.SetLifeTo(Mathf.Clamp(v, 0, 1) * this.maxLife);
    }

    public void ChangeInvincible()
    {
        this.SetInvincible(!this.invincible);
    }

    public void SetInvincible(bool invincible)
    {
        this.invincible = invincible;
    }

    /// <summary>
    /// Always scales from initialMaxLife, so repeated calls do not compound, and counts other than
    /// 2, 3 or 4 restore the base. CurrentLife is left as is. Example: base 100 and
    /// threePlayersLifeFactor 1.5 give 150.
    /// </summary>
    public void ComputeMaxHealth(int playersCount)
    {
        switch (playersCount)
        {
            case 2:
                maxLife = initialMaxLife * twoPlayersLifeFactor;
                break;
            case 3:
                maxLife = initialMaxLife * threePlayersLifeFactor;
                break;
            case 4:
                maxLife = initialMaxLife * fourPlayersLifeFactor;
                break;
            default:
                maxLife = initialMaxLife;
                break;
        }
    }

    private void LowLifeUpdate(bool lifeRatioChanged)
    {
        bool hideStatus = false;
        if (controller)
        {
            // True only on the frame the controller's Hidden flag flips, so the flash restarts
            // when the character reappears.
            hideStatus = lastHidenStatus != controller.Hidden;
            lastHidenStatus = controller.Hidden;
        }

        // A player-controlled character that is dead, inactive or hidden has its flash stopped and
        // its low-life state left unchanged.
        if (this.controller && (this.controller.GetIsPlayerOrControlled() &&
            (this.controller.IsDead || !this.controller.gameObject.activeInHierarchy || this.controller.Hidden)))
        {
            if (this.lowLifeRun != null)
            {
                this.StopLowLife(this.controller as Custom2DController);
            }
            return;
        }

        // Low-life state is left when the ratio rises above the threshold and entered when it
        // falls below it; a ratio exactly at the threshold keeps the current state.
        if (lowLife)
        {
            if (CurrentLifeRatio > GlobalGameParam.singleton.lowLifeRatio)
            {
                lowLife = false;
            }
        }
        else if (CurrentLifeRatio < GlobalGameParam.singleton.lowLifeRatio)
        {
            lowLife = true;
        }

        if(controller && controller.GetIsPlayerOrControlled())
        {
            VisualLowLifeFeedback(lifeRatioChanged || hideStatus);
        }
    }

    private void VisualLowLifeFeedback(bool lifeRatioChanged)
    {
        if (this.controller is Custom2DController)
        {
            var controller2D = this.controller as Custom2DController;
            // lowLifeRun is the single flag that the flash is running; the portrait coroutine
            // follows it when the player has a UI portrait.
            if (this.lowLife && !NerverLowLifeFeedBackException(controller2D) && !this.controller.IsDead)
            {
                if (this.lowLifeRun == null)
                {
                    this.StartLowLife(controller2D);
                }
                else if (lifeRatioChanged)
                {
                    StopLowLife(controller2D);
                    StartLowLife(controller2D);
                }
            }
            else if (this.lowLifeRun != null)
            {
                this.StopLowLife(controller2D);
            }
        }
    }

    public bool NerverLowLifeFeedBackException(Custom2DController controller)
    {
        // Controlled characters in the "Dead" or "WaitForTrigger" state get no low-life feedback.
        return controller.GetIsControlled() &&
            (controller.stateMachine.IsStateActive("Dead") || controller.stateMachine.IsStateActive("WaitForTrigger"));
    }

    private void StartLowLife(Custom2DController controller2D)
    {
        // AI players in PvP never flash.
        if (controller2D.GetIsPlayerIA() && SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() ==
            GlobalGameplayManager.GameMode.PvP)
            return;

        // The curve input is 1 - ratio / lowLifeRatio: with threshold 0.3 and ratio 0.15 it is
        // 0.5, reaching 1 at zero life. A duration of float.MaxValue keeps the flash running until
        // StopLowLife.
        this.lowLifeRun = StartCoroutine(TordeLinAnimation.IntermitentColors(controller2D.pixelShaderPresetsComponent,
            controller2D.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit),
            GlobalGameParam.singleton.whiteDurationDependingOnLifeRatio.Evaluate(1f - (CurrentLifeRatio / GlobalGameParam.singleton.lowLifeRatio)),
            GlobalGameParam.singleton.redDurationDependingOnLifeRatio.Evaluate(1f - (CurrentLifeRatio / GlobalGameParam.singleton.lowLifeRatio)),
            float.MaxValue, true));

        if (controller2D.GetIdPlayerUI_ID() >= 0)
        {
            lowLifeRun_Portrait = StartCoroutine(
                Magic.Helpers.MagicAnimation.SwitchBetweenColors(PlayerUI.GetPlayerUI().playerUIData[controller2D.GetIdPlayerUI_ID()].portrait,
                Color.white, GlobalGameParam.singleton.playerAndUIColorOnLowLife,
                GlobalGameParam.singleton.whiteDurationDependingOnLifeRatio.Evaluate(1f - (CurrentLifeRatio / GlobalGameParam.singleton.lowLifeRatio)),
                GlobalGameParam.singleton.redDurationDependingOnLifeRatio.Evaluate(1f - (CurrentLifeRatio / GlobalGameParam.singleton.lowLifeRatio)),
                float.MaxValue, true));
        }
    }

    private void StopLowLife(Custom2DController controller2D)
    {
        // Both coroutines are stopped under the lowLifeRun handle; the portrait one only exists
        // when the player has a UI portrait.
        if (this.lowLifeRun != null)
        {
            if (this.lowLifeRun_Portrait != null)
            {
                StopCoroutine(this.lowLifeRun_Portrait);
            }
            this.lowLifeRun_Portrait = null;

            StopCoroutine(this.lowLifeRun);
            this.lowLifeRun = null;

            // After stopping, the colours are reset: the Spine skeleton tint goes back to white
            // when present, otherwise the Hit shader preset is removed, and the portrait goes back
            // to white.
            if (controller2D.Skeleton != null && controller2D.Skeleton.skeleton != null)
            {
                controller2D.Skeleton.skeleton.SetColor(Color.white);
            }
            else
            {
                controller2D.pixelShaderPresetsComponent.RemoveChanges(PixelShaderPresets.SpecialPreset.Hit);
            }

            int currIdPlayer_UI = controller2D.GetIdPlayerUI_ID();
            if (currIdPlayer_UI >= 0)
            {
                PlayerUI.GetPlayerUI().playerUIData[currIdPlayer_UI].portrait.color = Color.white;
            }
        }
    }

    public void SpawLifeBarIcon()
    {
        // Turning lifeBar off returns an existing bar to the pool.
        if (!lifeBar && currentLifeBar)
        {
            PrefabPool.Release(currentLifeBar, false);
            currentLifeBar = null;
        }

        if (!lifeBar)
            return;

        if (!this.controller)
            return;

        // Player characters never get a floating bar, and a new bar is created only while none
        // exists.
        if (this.controller.GetIsPlayerOrControlled())
            return;

        if (this.currentLifeBar != null)
            return;

        GameObject icon = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.InstantiateEnemiesLifeBarIcon();
        if (icon != null)
        {
            icon.transform.SetParent(this.controller.transform);
            currentLifeBar = icon;
            // Renderer whose height sets how far above the controller the bar sits.
            currentLifeBarRend = this.controller.graphics.GetComponentInChildren<Renderer>();
            UpdateLifeBarPosition();
            this.lifeBarCanvasGroup = this.currentLifeBar.GetComponent<CanvasGroup>();
            if (this.lifeBarCanvasGroup)
            {
                this.lifeBarCanvasGroup.alpha = 0;
            }

            // Child 2 is the trailing bar and child 3 is the current-life bar; both start full.
            var progressBar = currentLifeBar.transform.GetChild(2);
            var progressBar2 = currentLifeBar.transform.GetChild(3);
            progressBar2.localScale = Vector3.one;
            progressBar.localScale = progressBar2.localScale;
        }
    }

    public void OnLifeChanged()
    {
        // At full life the bar is not updated or shown.
        if (CurrentLifeRatio != 1f)
        {
            if (currentLifeBar)
            {
                var progressBar = currentLifeBar.transform.GetChild(3);
                if (progressBar)
                {
                    // The current-life bar jumps to the new ratio at once, while the trailing bar
                    // starts a one-second catch-up from its present width.
                    progressBar.localScale = new Vector2(Mathf.Clamp(CurrentLifeRatio, 0f, 1f), progressBar.localScale.y);
                }
                nextChangeLifeBarScale = 1f;
                initialScaleLife = currentLifeBar.transform.GetChild(2).localScale.x;

                UpdateLifeBarPosition();
            }

            if (lifeBarCanvasGroup)
            {
                // Nonzero life shows the bar for lifeBarRemainTime; zero or less hides it at once.
                if (CurrentLifeRatio > 0)
                {
                    nextHideBar = GlobalGameParam.singleton.lifeBarRemainTime;
                    lifeBarCanvasGroup.alpha = 1;
                }
                else
                {
                    lifeBarCanvasGroup.alpha = 0;
                }
            }
        }
    }

    public void UpdateLifeBar()
    {
        if (currentLifeBar)
        {
            if (lifeBarCanvasGroup && nextHideBar > 0f)
            {
                nextHideBar -= Time.deltaTime;
                if (nextHideBar <= GlobalGameParam.singleton.lifeBarFadeOutTime)
                {
                    // Linear fade: with lifeBarFadeOutTime 0.5 and 0.25 s left, alpha is 0.5.
                    lifeBarCanvasGroup.alpha = nextHideBar / GlobalGameParam.singleton.lifeBarFadeOutTime;
                }
                if (nextHideBar < 0)
                {
                    lifeBarCanvasGroup.alpha = 0;
                }
            }

            if(nextChangeLifeBarScale > 0)
            {
                nextChangeLifeBarScale -= Time.deltaTime;
                Transform progressBar = currentLifeBar.transform.GetChild(2);
                var progressBar2 = currentLifeBar.transform.GetChild(3);

                if (nextChangeLifeBarScale < GlobalGameParam.singleton.lifeBarFadeOutTime) {
                    // The trailing bar lerps toward the current-life width over the window's last
                    // lifeBarFadeOutTime. For example, start 1, target 0.4, fade 0.5 and 0.25 s
                    // left give t 0.5 and width 0.7. It snaps to the target when the window ends.
                    progressBar.localScale = new Vector3(Mathf.Lerp(initialScaleLife, progressBar2.localScale.x, 
                        1 - (nextChangeLifeBarScale / GlobalGameParam.singleton.lifeBarFadeOutTime)), 
                        progressBar.localScale.y, progressBar.localScale.z);
                }
                if(nextChangeLifeBarScale < 0)
                {
                    progressBar.localScale = progressBar2.localScale;
                }
            }
        }
    }

    private void UpdateLifeBarPosition()
    {
        if (currentLifeBar)
        {
            float maxHeight = 2.5f;
            if (currentLifeBarRend)
            {
                // Example: a renderer 1.5 units tall gives an upward offset of 4 units, passed to
                // RecursiveLink with the controller.
                maxHeight += currentLifeBarRend.bounds.size.y;
            }
            currentLifeBar.transform.localPosition = Vector3.zero;
            TordeLinGameObject.RecursiveLink(currentLifeBar.transform, controller, Vector2.up * maxHeight);
        }
    }

    public void HideLifeBarInstant()
    {
        if (lifeBarCanvasGroup)
        {
            lifeBarCanvasGroup.alpha = 0;
        }
    }

    public void ReSetInitiateMaxLife()
    {
        // Makes the current maxLife the base for later ComputeMaxHealth calls.
        initialMaxLife = maxLife;
    }
}
