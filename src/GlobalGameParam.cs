/*
 * Holds tuning values as one asset: movement, slopes, collectibles, ranks, enemies, fight, grab,
 * camera, colors, UI, vibration, hit feedback, sound event names, menu flags and debug settings.
 * Code reaches it through the static singleton, which returns GlobalParam.GlobalGameParam. Beyond
 * plain fields, it maps a player type to a hit sound event name, cycles and applies a screen
 * resolution kept in switchResolution, and toggles a quality level kept in switchQuality, which
 * QualityToText names.
 */
using Magic.Helpers;
using UnityEngine;
/// <summary>
/// ToggleSwitchResolution, ApplySwitchResolution, ToggleSwitchQuality and GetAimingSpeed act on the
/// instance they are called on, while GetHitSoundEventDependingOnPlayerType reads its fields
/// through singleton.
/// </summary>
public class GlobalGameParam : ScriptableObject
{
    /// <summary>
    /// Field initializers below apply when the asset is first created; after that, the values
    /// serialized in the asset take their place.
    /// </summary>
    [Header("General")]
    public bool demoCut = false;
    public bool poolPlayers = true;
    public float timeBeforeUnspawnAfterControllerDisconnect = 10;
    public bool useOldCamera = false;
    public bool noGCCollect = true;
    public bool allLevelsAlwaysLoaded = false;

    [Header("PVP")]
    public bool alwaysResetPlayerChoosePvP = false;
    public bool canGodModeDuringPVP = false;
    public GameObject defaultPvPControllable;
    public float lowBonusRateRatio = 2.5f;
    public float highBonusRateRatio = 0.5f;
    public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues changeRigidbody2DValuesInThrownState;
    public bool inversedInputInInvGrav = false;

    /// <summary>
    /// Plain names tagged FxName, the same attribute GlobalFxReferences puts on its effect name
    /// fields.
    /// </summary>
    [FxName] public string lifeCollectible;
    [FxName] public string manaCollectible;

    [Header("Movement")]
    public float backwardSpeedRatio = 0.5f;
    public float fastFallGravityRatio = 2.0f;
    public float ratioGravityStickOnWall = 0.25f;
    public float timeAfterFallingWhenPlayerStillCanJump = 0.2f;
    public float delayBeforeFastFall = 0.5f;
    public float cornerTriggerForceRatioPlayerDash = 0.5f;
    public float forceOnLeaveCliffHangerRatio = 1;
    public float minimumHorizontalMove = 0.65f;
    public float minimumHorizontalStickValueToMove = 0.1f;
    public float thrownBaseForce = 1000;
    public float thrownBaseDuration = 0.1f;
    public float minimumTimeAfterDashToJump = 0.2f;
    public float resetDirectionRoofCD = 0.25f;
    public float gravityInertiaPlayer = 1.5f;
    public float gravityInertiaDampingPlayer = 1f;
    [Header("Slopes handling")]
    public float maxSlopeAngle = 60.0f;
    public float maxSlopeStep = 45.0f;
    public float slopeStep = 0.1f;
    public float slopeFactorAsc = 10.0f;
    public float slopeFactorDesc = 100.0f;
    public float slopeMaxYMouvement = 1.0f;
    public float angularGroundForce = 50f;
    public float pushFactor = 200;

    [Header("Collectibles")]
    public int maxCheckpointBonus = 20;
    public int coinSmallValue = 1;
    public int coinMediumValue = 2;
    public int coinLargeValue = 5;
    public float CollectibleRatio = 0.7f;
    public float lifeManaCollectibleRatio = 0.4f;

    public int totalCoins = 2700;
    public int totalScrolls = 29;
    public int tutorialCoinCount = 150;

    [Header("Ranks")]
    public float goldRankRatio = 0.7f;
    public float silverRankRatio = 0.3f;
    public int rankWorstDeathCount = 15;
    public float rankWorstTimeDiff = 6.0f;
    public float rankTimeFactor = 1f;
    public float rankDeathFactor = 1f;
    public float rankCoinsFactor = 1f;


    [Header("Enemies")]
    public float distanceEnemiesStartAttack = 4.0f;
    public float maxZRandomEnemies = 1;
    public float maxYRandomEnemies = 1;
    public float maxScaleRandomEnemies = 0.1f;
    /// <summary>
    /// Vector2.up * 2 converts implicitly to the Vector3 (0, 2, 0), with z set to 0.
    /// </summary>
    public Vector3 entityPositionToCenter = Vector2.up * 2;
    public int maxLavaMonsterCount = 30;
    [FxName] public string fxOnEnemyDeath;

    [Header("DeathAnimation Enemies")]
    public float yforceOnDeath = 100.0f;
    public float xforceOnDeath = 100.0f;
    public float minRandomMultiplierDeathForces = 0.5f;
    public float maxRandomMultiplierDeathForces = 2.0f;
    public AnimationCurve yModificationOnDeath;
    public AnimationCurve xModificationOnDeath;
    public float deathDurationOffset;
    public float torqueToAddOnDeath;

    [Header("Death Player")]
    public float freezeFrameDelay = 0.5f;
    public float freezeFrameTime = 0.5f;
    public float freezeFrameFadeInTime = 0.5f;
    public float freezeFrameFadeOutTime = 0.5f;
    public float lifeRatioOnResurection = 0.25f;

    [Header("Fight")]
    public bool freezeAlsoAppliedToAttacker = true;
    public bool stunAll = false;
    public bool stunWhenPlayersAreHit = false;
    public bool canGrabOtherPlayersInAdventure = false;
    public float timeBeforeResetCombo = 1.0f;
    public bool resetComboMeterIfHitNothing = false;
    public float ratioGravityAttackInAir = 0.25f;
    public float XMoveAttackInAir = 0.25f;

    public float minStunDuration = 1.5f;
    public float stunDurationBonusPerUnitySize = 1f;
    public float invincibilityDurationAfterRespawn = 3f;
    public float ejectedPlayersCannotMoveRatio = 0.3f;
    public float animRatioCanMoveAgainEjected = 0.8f;

    public float timeBeforeBeingAbleToPerformActions = 1.5f;
    public float comboMeterManaPerCombo = 1f;

    [Header("Attacks Availability")]
    public bool chargedAttackAvailable = true;
    public bool heavyDownAttacksAvailable = false;

    [Header("Grab")]
    public float aimingSpeed = 5;
    public float aimingSpeedSlow = 5;
    public bool noNeedDirectionForMoving = false;
    public float switchRatioAimingSpeed = 1;
    public float maxUpGrabAngle = 45;
    public float maxDownGrabAngle = 45;
    public AnimationCurve aimingSpeedDependingOnStickMagnitude;
    public float timeBeforeLeaveGrab = 4;
    public float backwardGrabDistRatio = 0.3f;
    public float thrownStayInTheAirRatio = 1f;

    [Header("Fxs")]
    public FxList fxList;
    public bool hitFxFlip = true;
    public bool hitFxRotate = true;

    [Header("Camera")]
    public bool underworldSoulCameraFocus = false;
    public bool allowCameraFrameZoom = false;
    public float zOffsetWhenPlayersFarFromEachOther = 10f;
    public float maxZCamera = 100.0f;
    public float normalCameraFoV = 60;
    public float normalTimeBeforeDeathPlayerOffCam = 3;
    public float cameraFrameSpeed = 5;
    public float cameraFrameSpeedWhenInside = 25;
    public float cameraFrameFadeOutTime = 1;
    public float distanceFromCamSpawnerActive = 200;
    public float minDistSlowWhenChangeMinMaxFrame = 30;
    public float cameraFrameStartSmoothingRatio = 0.2f;
    public float cameraTriggerTimeRatio = 10.0f;
    public float cameraInterpolateZoomRatioPerDist = 0.1f;
    public float maxCameraInterpolateTime = 7.5f;
    public float fastCineRatioDist = 0.025f;
    public float fastCineMinTimePerTarget = 1.0f;
    public float fastCineMaxTimePerTarget = 3.0f;
    public float fastCineTimeStayPerTarget = 0.5f;
    public AnimationCurve followRailInCurveInfluence;
    public AnimationCurve followRailOutCurveInfluence;
    public AnimationCurve influenceCamOutCurveInfluence;

    [Header("Colors")]
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color[] playersColor;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color[] teamColors;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color neutralColor = Color.white;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color controllableColor;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color bossLifeBarBaseColor;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color bossLifeBarAllyColor;

    [Header("UI")]
    public bool blockSandMonk;
    public float loadingFadeTime = 1;
    public bool blockChifu;
    public bool blockDragonGirl;
    public AnimationCurve redDurationDependingOnLifeRatio;
    public AnimationCurve whiteDurationDependingOnLifeRatio;
    public bool noArrowOnPlayersInAdventure = true;
    public GameObject aimingUIArrowPrefab;
    public InputVisual.ControllerEntry currentInputVisualControllers;
    public bool physicFreezeInPVP = false;
    public float portraitVibrationOnHitSpeed = 10;
    public float portraitVibrationOnHitDuration = 1;
    public float lowLifeRatio = 0.2f;
    public Color playerAndUIColorOnLowLife = Color.red;

    [Header("Vibrations")]
    public float minimumDmgValueToEnemiesToVibrate = 3.0f;
    public float maxClampDmgValueToEnemiesVibration = 10.0f;
    public float VibrationDurationDmgToEnemies = 0.5f;
    public float minClampDmgValueToPlayerVibration = 3.0f;
    public float maxClampDmgValueToPlayerVibration = 10.0f;
    public float VibrationDurationDmgToPlayer = 0.25f;

    [Header("Hit")]
    public bool OverrideHitFxOnEnemiesAddedInsteadOfReplaced = true;

    public Color enemyColorOnHit = Color.grey;
    public float enemyTimeInNormalColor = 0.05f;
    public float enemyTimeInHitColor = 0.05f;
    public float enemyTotalTimeChangeColor = 0.15f;

    public Color playerColorOnHit = Color.red;
    public float playerTimeInNormalColor = 0.05f;
    public float playerTimeInHitColor = 0.05f;
    public float playerTotalTimeChangeColor = 0.25f;

    public float graphicsVibrationDuration = 0.25f;
    public float graphicsVibrationSpeed = 20.0f;
    public float playerGraphicsVibrationSpeed = 2.0f;
    public float maxClampDmgValueToFxScale = 5.0f;

    public float freezeAnimFromPVPHitsRatio = 1f;
    public float freezePhysicFromPVPHitsRatio = 1f;

    public float maxHitForceMagnitude = 1000f;
    public float maxHitForceDuration = 2f;

    public float forceOnHitDefendingEnemy = 200;

    public float lifeBarFadeInTime = 1f;
    public float lifeBarRemainTime = 3f;
    public float lifeBarFadeOutTime = 1.5f;

    [Header("Sounds")]
    public bool canRandomStartSound = true;


    /// <summary>
    /// Normal and heavy hit sound events in pairs; GetHitSoundEventDependingOnPlayerType reads the
    /// mk_ pair for Monkey, sf_ for Chifu, kh_ for Kihong and sm_ for SandMonk, and no pair for
    /// DragonGirl.
    /// </summary>
    public string mk_HitSoundEvent = "HitBy_PC_MK";
    public string mk_HitHeavySoundEvent = "HitBy_PC_MK_Heavy";
    public string sf_HitSoundEvent = "HitBy_PC_KH";
    public string sf_HitHeavySoundEvent = "HitBy_PC_KH_Heavy";
    public string kh_HitSoundEvent = "HitBy_PC_CF";
    public string kh_HitHeavySoundEvent = "HitBy_PC_CF_Heavy";
    public string sm_HitSoundEvent = "HitBy_PC_SM";
    public string sm_HitHeavySoundEvent = "HitBy_PC_SM_Heavy";

    public string deathAdventureSoundEvent = "DeathAdventure";
    public string deathPvpOneLife = "DeathPvpOneLife";
    public string deathPvpFinal = "DeathPvpFinal";
    public string onExitSoundSuffix = "_Exit";
    public string enemy_Hit_Defend_IA_Sound = "Enemy_Hit_Defend_IA";
    public string enemy_Hit_Player_Sound = "Enemy_Hit_Player";
    public string enemy_Hit_Controlled_Sound = "Enemy_Hit_Controlled";

    public string endOfFightSoundEvent = "_Evt_Fight_Jingle_End";
    public string projectile_Hit_Player = "Projectile_Hit_Player";

    public string dialog_StopDialogOnLastOne = string.Empty;

    [Header("Menu Sounds")]
    public string menu_validateMediumSoundEvent;
    public string menu_cancelMediumSoundEvent;
    public string menu_switchMediumSoundEvent;
    public string menu_validateLightSoundEvent;
    public string menu_cancelLightSoundEvent;
    public string menu_switchLightSoundEvent;

    public string pauseMenuEnter = "Menu_Pause_Enter";
    public string pauseMenuExit = "Menu_Pause_Exit";
    public string pauseMenuPvpOnlineEnter = "Menu_Pause_Enter_PVP";
    public string pauseMenuPvpOnlineExit = "Menu_Pause_Exit_PVP";
    public string scrollMenuFirstTime = string.Empty;
    public string menu_switchOptionSoundEvent = "UI_Menu_Gen_Option_Switch";
    public string menu_switchPaperSoundEvent = "UI_Menu_PVP_Map_Switch";

    [Header("PlayerPath")]
    public GameObject respawnPathTriggerPrefab;

    [Header("Fluid2D")]
    public GameObject genericFluidEffector;

    [Header("Anims")]
    public bool newAnimSystem = false;

    [Header("Menus")]
    public bool endOfLevelScore = true;
    public bool newEndOfPvP = true;
    public bool pvpLevelSelector = true;
    public bool adventureLevelSelector = true;
    public bool pvpOptions = true;

    [Header("Debug")]
    public string curVersion;
    public bool smokeTest;
    /// <summary>
    /// Quality level index passed to QualitySettings.SetQualityLevel by ToggleSwitchQuality and
    /// named by QualityToText; the toggle only moves it between 0 and 2.
    /// </summary>
    public int switchQuality = 0;
    public bool useSceneBundles = false;
    public float timeReverseGravity = 0.5f;

    public bool addSlashOnSwitchBundlePath = true;

    /// <summary>
    /// Shared state of the two resolution methods: ToggleSwitchResolution advances it,
    /// ApplySwitchResolution re-applies it.
    /// </summary>
    public ResolutionMode switchResolution = ResolutionMode.r1600x900;
    public bool switchResolutionChangesWithMode = true;
    public SkuPS4 ps4Sku = SkuPS4.ALPHA;

    /// <summary>
    /// Returns the asset GlobalParam holds, not this instance, so edits on another loaded copy are
    /// not seen through it.
    /// </summary>
    public static GlobalGameParam singleton
    {
        get
        {
            return GlobalParam.GlobalGameParam;
        }
    }

    /// <summary>
    /// Example: Monkey with heavy true returns mk_HitHeavySoundEvent, by default HitBy_PC_MK_Heavy;
    /// with heavy false it returns mk_HitSoundEvent.
    /// </summary>
    public static string GetHitSoundEventDependingOnPlayerType(PlayerPrefabType prefab, bool heavy = false)
    {
        // Stays empty for DragonGirl and any type without a case, so callers get an empty string
        // rather than null.
        string val = string.Empty;

        switch (prefab)
        {
            case PlayerPrefabType.Monkey:
                val = heavy ? singleton.mk_HitHeavySoundEvent : singleton.mk_HitSoundEvent;
                break;
            case PlayerPrefabType.Chifu:
                val = heavy ? singleton.sf_HitHeavySoundEvent : singleton.sf_HitSoundEvent;
                break;
            case PlayerPrefabType.Kihong:
                val = heavy ? singleton.kh_HitHeavySoundEvent : singleton.kh_HitSoundEvent;
                break;
            case PlayerPrefabType.SandMonk:
                val = heavy ? singleton.sm_HitHeavySoundEvent : singleton.sm_HitSoundEvent;
                break;
            case PlayerPrefabType.DragonGirl:
                break;
            default:
                break;
        }
        return val;
    }

    /// <summary>
    /// Cycles 720p to 1080p to 900p and back to 720p, always fullscreen, logging the new mode; a
    /// mode outside these three changes neither the field nor the screen.
    /// </summary>
    public void ToggleSwitchResolution()
    {
        // From the default r1600x900, the first call sets 1280x720, the second 1920x1080 and the
        // third 1600x900 again.
        switch (switchResolution)
        {
            case ResolutionMode.r1280x720:
                Screen.SetResolution(1920, 1080, true);
                switchResolution = ResolutionMode.r1920x1080;
                MagicDebug.DebugLog("Set resolution to 1080p");
                break;
            case ResolutionMode.r1600x900:
                switchResolution = ResolutionMode.r1280x720;
                Screen.SetResolution(1280, 720, true);
                MagicDebug.DebugLog("Set resolution to 720p");
                break;
            case ResolutionMode.r1920x1080:
                switchResolution = ResolutionMode.r1600x900;
                Screen.SetResolution(1600, 900, true);
                MagicDebug.DebugLog("Set resolution to 900p");
                break;
        }

    }
    /// <summary>
    /// Unlike the toggle, it logs nothing and leaves switchResolution as it is; a mode outside the
    /// three cases does nothing.
    /// </summary>
    public void ApplySwitchResolution()
    {
        switch (switchResolution)
        {
            case ResolutionMode.r1280x720:
                Screen.SetResolution(1280, 720, true);
                break;
            case ResolutionMode.r1600x900:
                Screen.SetResolution(1600, 900, true);
                break;
            case ResolutionMode.r1920x1080:
                Screen.SetResolution(1920, 1080, true);
                break;
        }
    }

    /// <summary>
    /// Flips 0 to 2 and 2 to 0; any other value, such as 3, is kept but still applied by the call
    /// at the end.
    /// </summary>
    public void ToggleSwitchQuality()
    {
        switch (switchQuality)
        {
            case 0:
                switchQuality = 2;
                // Logged after the assignment, so the text names the new level, for example half
                // when moving from 0 to 2.
                MagicDebug.DebugLog("Set quality to " + QualityToText());
                break;
            case 2:
                switchQuality = 0;
                MagicDebug.DebugLog("Set quality to " + QualityToText());
                break;
        }

        // The true argument lets the level change also apply expensive settings such as
        // anti-aliasing.
        QualitySettings.SetQualityLevel(switchQuality, true);
    }

    /// <summary>
    /// Only 0, 2, 3 and 4 have names; level 1 or any other value reads as a dash.
    /// </summary>
    public string QualityToText()
    {
        switch (switchQuality)
        {
            case 0:
                return "full";
            case 2:
                return "half";
            case 3:
                return "quarter";
            case 4:
                return "eighth";
            default:
                return "-";
        }
    }

    /// <summary>
    /// Both speeds default to 5, so the slow flag changes the result only once an asset sets them
    /// apart.
    /// </summary>
    public float GetAimingSpeed(bool slow)
    {
        return slow ? aimingSpeedSlow : aimingSpeed;
    }

}
