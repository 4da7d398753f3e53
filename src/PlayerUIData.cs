/*
 * Holds one player's HUD references (portrait, life and power-up bars, combo, score, dead marker)
 * and switches their visibility and colors through DoAction. Because this is a plain serializable
 * class, every coroutine is started and stopped on the PlayerUI singleton, and its handle is kept
 * here so a new blink or flash can stop the previous one. Init must run first: it caches the
 * damage image, bar widths and handler position, then applies the NotChoosed look. ReinitPosition
 * does nothing until Init has run.
 */
using UnityEngine;
using UnityEngine.UI;
using Magic;
using Magic.Helpers;

[System.Serializable]
public class PlayerUIData
{
    /// <summary>
    /// States DoAction can apply: four selection looks, Dead/NotDead which only toggle deadObject,
    /// and ShakeNoMana which shakes the power-up bar.
    /// </summary>
    public enum PlayerUIData_Acion
    {
        NotChoosed,
        Choosed,
        PreChoosed,
        NotSelectable,
        Dead,
        NotDead,
        ShakeNoMana,
    }

    public GameObject graphicHandler;
    public GameObject gameObjectHandler;
    public GameObject PortraitAndGaugesHandler;

    public GameObject lifeBar;
    public GameObject lifeBarHandler;
    public GameObject powerUpBar;
    public GameObject powerUpBarHandler;
    public Image changePlayerButton;
    public GameObject deadObject;

    public Image lifeBarImg;
    public Image portrait;

    public Sprite powerUpPicture;
    public Image powerUp;

    public Sprite lastSpritePortrait;
    public Transform portraitWorldPos;
    public Sprite portraitPicture;

    public Text comboMeter;
    public Animation comboMeterAnimation;
    public Transform playerIconPos;
    public Transform lifesPos;

    public GameObject lifeBarDamageObject;

    public RectTransform lifeBarHit;

    public ParticleSystem[] particlesToEnableOnFullMana;
    public Transform[] toEnableOnFullMana;
    public ParticleSystem[] particlesToDisableOnNotFullMana;
    public Transform[] toDisableOnNotFullMana;

    public GameObject fullManaInput;

    public Transform scoreCountHandler;
    public Text scoreCount;
    public Transform scoreIconWorldPos;

    public Text CoinCollectibleCount;

    internal Coroutine fadeComboMeterCoroutine;
    internal float lastLifeRatio;

    internal bool comboMeterHidden = true;

    internal bool selectable = true;

    /// <summary>
    /// Filled by Init from each bar's rect width; they stay 0 if the matching bar reference is
    /// unset.
    /// </summary>
    internal float initialLifeBarWidth;
    internal float initialPowerUpWidth;
    internal Coroutine lifeBarHitoutine;
    internal Coroutine pvpLifeBarHitRoutine;

    internal Coroutine deadRoutine;
    internal Coroutine notDeadRoutine;
    Image lifeBarDamageImg;

    Coroutine shakeNoMana;
    Coroutine lifeBarDamageObjectRoutine;
    Coroutine preChoosedCoroutine;
    Coroutine preChoosedCoroutineBis;
    Coroutine lifeBarDamageObjectFlashingRoutine;

    /// <summary>
    /// Set together by the four selection states: NotChoosed and NotSelectable clear both, Choosed
    /// sets only choosed, PreChoosed sets only prechoosed.
    /// </summary>
    internal bool choosed, prechoosed;

    /// <summary>
    /// Each selection state first stops any pre-choose blinking, so that no running coroutine keeps
    /// rewriting the colors set below.
    /// </summary>
    public void DoAction(PlayerUIData_Acion action)
    {
        switch (action)
        {
            case PlayerUIData_Acion.NotChoosed:
                prechoosed = false;
                choosed = false;
                StopPreChoosedCoroutine();

                PortraitAndGaugesHandler.SetActive(true);

                changePlayerButton.gameObject.SetActive(false);
                lifeBarHandler.SetActive(false);
                lifeBarHit.gameObject.SetActive(false);
                powerUpBarHandler.SetActive(false);
                

                // Half alpha keeps the portrait visible but dimmed, and the current RGB tint is
                // kept.
                portrait.color = new Color(portrait.color.r, portrait.color.g, portrait.color.b, 0.5f);
                break;
            case PlayerUIData_Acion.Choosed:
                prechoosed = false;
                choosed = true;
                StopPreChoosedCoroutine();

                PortraitAndGaugesHandler.SetActive(true);

                changePlayerButton.gameObject.SetActive(false);
                lifeBarHandler.SetActive(true);
                // Forces the life bar opaque while keeping its tint.
                lifeBarImg.color = new Color(lifeBarImg.color.r, lifeBarImg.color.g, lifeBarImg.color.b, 1);
                lifeBarHit.gameObject.SetActive(true);
                powerUpBarHandler.SetActive(true);

                portrait.color = new Color(portrait.color.r, portrait.color.g, portrait.color.b, 1);
                break;
            case PlayerUIData_Acion.PreChoosed:
                prechoosed = true;
                choosed = false;
                StopPreChoosedCoroutine();

                PortraitAndGaugesHandler.SetActive(true);
                
                changePlayerButton.gameObject.SetActive(true);
                lifeBarHandler.SetActive(true);
                powerUpBarHandler.SetActive(true);

                lifeBarImg.color = new Color(lifeBarImg.color.r, lifeBarImg.color.g, lifeBarImg.color.b, 1);

                // Both blinks run on the PlayerUI component and go between white and fully
                // transparent white; the remaining arguments are passed unchanged to
                // SwitchSmoothBetweenColors. The handles are stored so StopPreChoosedCoroutine can
                // end them.
                preChoosedCoroutine = PlayerUI.GetPlayerUI().StartCoroutine(MagicAnimation.SwitchSmoothBetweenColors(changePlayerButton, Color.white, new Color(1f, 1f, 1f, 0f), 0.5f, 999, true));
                preChoosedCoroutineBis = PlayerUI.GetPlayerUI().StartCoroutine(MagicAnimation.SwitchSmoothBetweenColors(portrait, Color.white, new Color(1f, 1f, 1f, 0f), 0.5f, 999, false));
                break;
            case PlayerUIData_Acion.NotSelectable:
                prechoosed = false;
                choosed = false;
                StopPreChoosedCoroutine();

                // Hides the whole portrait and gauges group at once, not the individual bars.
                PortraitAndGaugesHandler.SetActive(false);
                break;
            case PlayerUIData_Acion.Dead:
                deadObject.SetActive(true);
                // Only clears the routine handle; no coroutine is stopped in this case.
                deadRoutine = null;
                break;
            case PlayerUIData_Acion.NotDead:
                deadObject.SetActive(false);
                notDeadRoutine = null;
                break;
            case PlayerUIData_Acion.ShakeNoMana:

                // The null check keeps shakes from stacking, and the completion callback clears
                // the handle so a later request can start a new shake.
                if (shakeNoMana == null)
                {
                    shakeNoMana = ObjectCurveMover.MoveObject(powerUpBar.transform, 1f, 10, false, ()=> { shakeNoMana = null;});
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A blink stopped partway can leave its image partly transparent, so each stopped target is
    /// reset to opaque white. The handles are not cleared, so after the first PreChoosed every
    /// later call also resets both colors to white.
    /// </summary>
    void StopPreChoosedCoroutine()
    {
        if(preChoosedCoroutine != null)
        {
            PlayerUI.GetPlayerUI().StopCoroutine(preChoosedCoroutine);
            changePlayerButton.color = Color.white;
        }
        if(preChoosedCoroutineBis!=null)
        {
            PlayerUI.GetPlayerUI().StopCoroutine(preChoosedCoroutineBis);
            portrait.color = Color.white;
        }
    }

    bool init = false;

    /// <summary>
    /// Order matters here: widths and the handler position are captured before DoAction applies the
    /// NotChoosed look, and init is set last so that ReinitPosition has a stored position to return
    /// to.
    /// </summary>
    public void Init()
    {
        if (lifeBarDamageObject)
        {
            lifeBarDamageImg = lifeBarDamageObject.GetComponent<Image>();
        }

        if (lifeBar)
        {
            RectTransform rt = lifeBar.transform as RectTransform;
            // Records the rect width as it is at this moment, so the layout must already be at
            // full size when Init runs.
            initialLifeBarWidth = rt.rect.width;
        }

        if (powerUpBar)
        {
            RectTransform rt = powerUpBar.transform as RectTransform;
            initialPowerUpWidth = rt.rect.width;
        }

        SetInitialHandlerPosition();
        DoAction(PlayerUIData_Acion.NotChoosed);

        init = true;
    }

    public void SetInitialHandlerPosition()
    {
        if (gameObjectHandler)
        {
            // Stores the world position, not the local position; ReinitPosition restores it the
            // same way.
            initialGameObjectHandlerPosition = gameObjectHandler.transform.position;
        }
    }

    /// <summary>
    /// Restarts the damage flash. Any running flash is stopped, the image is forced opaque, and
    /// then it alternates between transparent and its current color for duration. With the default
    /// 0.5, both step arguments are 0.05.
    /// </summary>
    public void SetActiveThenInativeLifeBarDamage(float duration = 0.5f)
    {
        if (lifeBarDamageObject)
        {
            if (lifeBarDamageObjectRoutine != null)
            {
                PlayerUI.GetPlayerUI().StopCoroutine(lifeBarDamageObjectRoutine);
            }

            if (lifeBarDamageObjectFlashingRoutine != null)
            {
                PlayerUI.GetPlayerUI().StopCoroutine(lifeBarDamageObjectFlashingRoutine);
            }

            if(lifeBarDamageImg)
            {
                lifeBarDamageImg.color = new Color(lifeBarDamageImg.color.r, lifeBarDamageImg.color.g, lifeBarDamageImg.color.b, 1);
                lifeBarDamageObjectFlashingRoutine = PlayerUI.GetPlayerUI().StartCoroutine(MagicAnimation.SwitchBetweenColors(lifeBarDamageImg, new Color(lifeBarDamageImg.color.r, lifeBarDamageImg.color.g, lifeBarDamageImg.color.b, 0), lifeBarDamageImg.color, duration/10f, duration / 10f, duration, true));
            }
        }
    }

    Vector3 initialGameObjectHandlerPosition;

    /// <summary>
    /// Guarded by init because the stored position is Vector3.zero until it is captured, which
    /// would move the handler to the world origin.
    /// </summary>
    public void ReinitPosition()
    {
        if(init)
        {
            if (gameObjectHandler)
            {
                gameObjectHandler.transform.position = initialGameObjectHandlerPosition;
            }
        }
    }
}
