/*
 * Gives the game one static access point to its configuration assets, which are ScriptableObjects
 * stored under Resources and found by fixed asset names. GlobalNetworkParam is one such asset,
 * holding player limits, scoring values, timing and the short keys for RPC messages and room
 * properties, and its instance accessor goes through GlobalParam. GlobalParam caches one static
 * reference per asset. Most of these references are filled only by LoadAll or a setter, while
 * GlobalEditorParam, GlobalNetworkParam and PermanentAdventureBonuses load on first read. A
 * missing asset only logs a message and leaves its reference null.
 */
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Values saved in the asset override these field initializers, which only supply defaults when an
/// asset is created or a field is added; editing a default here leaves an existing asset's stored
/// value unchanged.
/// </summary>
public class GlobalNetworkParam : ScriptableObject
{
    #region classic stuff

    /// <summary>
    /// Delegates to the lazy getter in GlobalParam, so the first read loads the asset from
    /// Resources and later reads reuse the cached reference; the result is null if no asset of that
    /// name and type exists.
    /// </summary>
    public static GlobalNetworkParam instance { get { return GlobalParam.GlobalNetworkParam; } }

    #endregion

    #region GameModes

    [Header("GameModes")]
    public int freeForAllMaxPlayers = 4;
    public int duelMaxPlayers = 2;


    #endregion

    #region Score Values

    [Header("Score Values")]
    [Tooltip("you win that much points on winning an online game")]
    public int winPoints = 40;
    
    [Tooltip("you \"win\" that much points on losing an online game")]
    public int loosePoints = -20;

    [Tooltip("each kill gives that much points wether you win or loose an online")]
    public int killPoints = 10;

    [Tooltip("the online score can't exceed this value")]
    public int maxScore = 10000;

    [Tooltip("the faster you finish the game, the closer the multiplier will be to this value")]
    public float startTimeMultiplier = 2f;

    [Tooltip("the more time you take to finish the game, the closer the multiplier will be to this value\nif the game ends because the timer reached zero, your score will be multiplied by this value")]
    public float endTimeMultiplier = 0.5f;

    #endregion

    #region RPC_message_Strings

    /// <summary>
    /// HideInInspector only hides these fields: they are still serialized, so an existing asset
    /// keeps its stored letters even if an initializer changes. Within this group every value is
    /// distinct, and the room-property group below reuses the same letters, so a letter has a
    /// meaning only together with its group.
    /// </summary>
    [HideInInspector]
    public string ready = "a";
    [HideInInspector]
    public string sceneLoaded = "b";
    [HideInInspector]
    public string additionalPlayers = "c";
    [HideInInspector]
    public string canUnspawnPlayer = "d";
    [HideInInspector]
    public string canRespawnPlayer = "e";
    [HideInInspector]
    public string canFirstSpawnPlayer = "f";
    [HideInInspector]
    public string playAgain = "g";
    [HideInInspector]
    public string score = "h";
    [HideInInspector]
    public string beforePostLoading = "i";
    [HideInInspector]
    public string afterPostLoading = "j";

    #endregion

    #region RoomProperties

    /// <summary>
    /// Letters run from a to k in declaration order, with gameSettingsBitMask set apart at z; a new
    /// key needs a letter not yet taken in this group.
    /// </summary>
    [HideInInspector]
    public string gameStartTime = "a";
    [HideInInspector]
    public string gameMode = "b";
    [HideInInspector]
    public string gameMap = "c";
    [HideInInspector]
    public string playerSpawned = "d";
    [HideInInspector]
    public string gameSessionName = "e";
    [HideInInspector]
    public string gameTime = "f";
    [HideInInspector]
    public string gameLivesCount = "g";
    [HideInInspector]
    public string gameBonusAppearance = "h";
    
    [HideInInspector]
    public string gameControlledPossession = "i";
    [HideInInspector]
    public string privateGame = "j";
    [HideInInspector]
    public string matchmakingTimer = "k";

    [HideInInspector]
    public string gameSettingsBitMask = "z";

    #endregion

    [Header("RealTimeValues")]
    public float SlowAttackAnimationTime = 0.15f;
    public float ownerAttackSpeed = 0.75f;
    public float attackStartDelay = 0.03f;

    [Header("PositionSync")]
    public float teleportDistance = 15f;
    [HideInInspector]
    public readonly double MAX_SERVER_TIME = 4294967.295;
}


/// <summary>
/// Each asset follows the same pattern: a name constant passed to Resources.Load, a cached static
/// reference, a property, and for most a Load method that fills the reference only while it is
/// still empty.
/// </summary>
public static class GlobalParam
{

    //editor stuff
    readonly static string GLOBAL_PARAM_EDITOR_NAME = "GlobalEditorParam";
    /// <summary>
    /// Static, so once filled the reference is shared by every caller and survives scene loads
    /// until it is reassigned.
    /// </summary>
    static GlobalEditorParam globalEditorParam;

    //gameStuff
    readonly static string GLOBAL_PARAM_GAME_NAME = "GlobalGameParam";
    static GlobalGameParam globalGameParam;

    readonly static string GLOBAL_SETTINGS_INFO_NAME = "GlobalSettingsInfo";
    static GlobalSettingsInfo globalSettingsInfo;

    readonly static string FX_LIST_NAME = "FxList";
    static FxList fxList;

    readonly static string DIALOG_LIST_NAME = "DialogList";
    static DialogList dialogList;

    readonly static string HINT_LIST_NAME = "HintList";
    static HintList hintList;

    readonly static string Collectible_LIST_NAME = "CollectibleList";
    static CollectibleList collectibleList;

    readonly static string ACHIEVEMENTS_LIST_NAME = "AchievementList";
    static AchievementList achievementList;

    readonly static string UNLOCKABLE_LIST_NAME = "UnlockableList";
    static UnlockableList unlockableList;

    readonly static string BUYABLE_LIST_NAME = "BuyableList";
    static BuyableList buyableList;

    readonly static string SHADER_PRESET_LIST_NAME = "ShaderPresetList";
    static PixelShaderPresetsData shaderPresetList;

    readonly static string LOADING_LIST_NAME = "PreLoadingDataPerMap";
    static PreLoadingDataPerMap preLoadingDataPerMap;

    readonly static string ERRORLIST_NAME = "ErrorList";
    static ErrorLogViewer errorList;

    readonly static string LEVEL_DESCRIPTOR_NAME = "GlobalLevelDescriptor";
    static GlobalLevelDescriptor levelDescriptorList;


    readonly static string FX_MANAGER_NAME = "CharacterFXManager";
    static CharacterFXManager characterFXManager;


    readonly static string UNDERWORLD_SOUL_PARAM_NAME = "UnderWorldSoulParams";
    static UnderworldSoulParam underWorldSoulParam;


    readonly static string DEAD_SOUL_PARAM_NAME = "DeadSoulParam";
    static DeadSoulParam deadSoulParam;

    readonly static string CHECKPOINTS_LIST_NAME = "CheckPointsList";
    static CheckPointsList checkPointList;


    readonly static string GLOBAL_PARAM_NETWORK_NAME = "GlobalNetworkParam";
    static GlobalNetworkParam globalNetworkParam;

    readonly static string PERMANENT_ADVENTURE_BONUSES = "PermanentAdventureBonuses";
    static PermanentAdventureBonuses permanentAdventureBonuses;

    /// <summary>
    /// GlobalGameParam must load first because LoadFxList reads its fxList. UnlockableList loads
    /// before the save, so its unlocks are applied again where they are shown.
    /// </summary>
    public static void LoadAll()
    {
        // Each loader returns early when its reference is already set, so calling LoadAll again
        // only retries assets that were missing and keeps any value already assigned through a
        // setter.
        LoadGlobalGameParam();
        LoadGlobalSettingsInfo();
        LoadFxList();
        LoadAchievementList();
        LoadBuyableList();
        LoadCharacterFxList();
        LoadCheckPointList();
        LoadCollectibleList();
        LoadDeadSoulParam();
        LoadDialogList();
        LoadErrorList();
        LoadHintList();
        LoadLevelDescriptorList();
        LoadPreLoadingData();
        LoadShaderPresetList();
        LoadUnderWolrdSoulParam();
        LoadUnlockableList();
    }

    /// <summary>
    /// Loads on first read instead of in LoadAll, and repeats the Resources.Load attempt and the
    /// log on every read while the asset is missing.
    /// </summary>
    public static GlobalEditorParam GlobalEditorParam
    {
        get
        {
            // Unity's bool conversion treats a destroyed object like null, so a destroyed cached
            // asset is loaded again here.
            if (!globalEditorParam)
            {
                // The as cast gives null both when no asset has this name and when the asset found
                // is of another type, and both cases reach the log below.
                globalEditorParam = Resources.Load(GLOBAL_PARAM_EDITOR_NAME) as GlobalEditorParam;
                if (!globalEditorParam)
                {
                    MagicDebug.DebugLog("Cannot find GlobalEditorParam, check path");
                }
            }

            return globalEditorParam;
        }
        set
        {
            // Replaces the cached asset without any check; assigning null makes the next read load
            // from Resources again.
            globalEditorParam = value;
        }
    }
    /// <summary>
    /// Only returns the cached reference, without loading, so it is null until LoadAll or the
    /// setter fills it.
    /// </summary>
    public static GlobalGameParam GlobalGameParam
    {
        get
        {
            return globalGameParam;
        }
        set
        {
            // A null assigned here stays until the next LoadAll call fills it again.
            globalGameParam = value;
        }
    }

    static void LoadGlobalGameParam()
    {
        if (!globalGameParam)
        {
            globalGameParam = Resources.Load(GLOBAL_PARAM_GAME_NAME) as GlobalGameParam;
            if (!globalGameParam)
            {
                MagicDebug.DebugLog("Cannot find GlobalGameParam, check path");
            }
        }
    }
    public static GlobalSettingsInfo GlobalSettingsInfo
    {
        get
        {
            return globalSettingsInfo;
        }
        set
        {
            globalSettingsInfo = value;
        }
    }

    static void LoadGlobalSettingsInfo()
    {
        if (!globalSettingsInfo)
        {
            globalSettingsInfo = Resources.Load(GLOBAL_SETTINGS_INFO_NAME) as GlobalSettingsInfo;
            if (!globalSettingsInfo)
            {
                MagicDebug.DebugLog("Cannot find GlobalSettingsInfo, check path");
            }
        }
    }
    public static FxList FxList
    {
        get
        {
            return fxList;
        }
        set
        {
            fxList = value;
        }
    }

    static void LoadFxList()
    {

        if (!fxList)
        {
            // Takes the list held by GlobalGameParam instead of a separate Resources asset; if
            // LoadGlobalGameParam found no asset, this line throws a NullReferenceException
            // instead of logging.
            fxList = GlobalGameParam.fxList;
            if (!fxList)
            {
                MagicDebug.DebugLog("Cannot find fxList, check path");
            }
        }
    }
    public static DialogList DialogList
    {
        get
        {
            return dialogList;
        }
        set
        {
            dialogList = value;
        }
    }

    static void LoadDialogList()
    {
        if (!dialogList)
        {
            dialogList = Resources.Load(DIALOG_LIST_NAME) as DialogList;
            if (!dialogList)
            {
                // DialogList, HintList, UnlockableList and BuyableList report a missing asset
                // through DebugLogError, while the other loaders use DebugLog.
                MagicDebug.DebugLogError("Cannot find DialogList, check path");
            }
        }
    }
    public static HintList HintList
    {
        get
        {
            return hintList;
        }
        set
        {
            hintList = value;
        }
    }

    static void LoadHintList()
    {
        if (!hintList)
        {
            hintList = Resources.Load(HINT_LIST_NAME) as HintList;
            if (!hintList)
            {
                MagicDebug.DebugLogError("Cannot find HintList, check path");
            }
        }
    }
    public static CollectibleList CollectibleList
    {
        get
        {
            return collectibleList;
        }
        set
        {
            collectibleList = value;
        }
    }

    static void LoadCollectibleList()
    {
        if (!collectibleList)
        {
            collectibleList = Resources.Load(Collectible_LIST_NAME) as CollectibleList;
            if (!collectibleList)
            {
                MagicDebug.DebugLog("Cannot find collectibleList, check path");
            }
        }
    }
    public static AchievementList AchievementList
    {
        get
        {
            return achievementList;
        }
        set
        {
            achievementList = value;
        }
    }

    static void LoadAchievementList()
    {
        if (!achievementList)
        {
            achievementList = Resources.Load(ACHIEVEMENTS_LIST_NAME) as AchievementList;
            if (!achievementList)
            {
                MagicDebug.DebugLog("Cannot find achievementList, check path");
            }
        }
    }
    public static UnlockableList UnlockableList
    {
        get
        {
            return unlockableList;
        }
        set
        {
            unlockableList = value;
        }
    }

    static void LoadUnlockableList()
    {
        if (!unlockableList)
        {
            unlockableList = Resources.Load(UNLOCKABLE_LIST_NAME) as UnlockableList;
            if (!unlockableList)
            {
                MagicDebug.DebugLogError("Cannot find unlockableList, check path");
            }
        }
    }
    public static BuyableList BuyableList
    {
        get
        {
            return buyableList;
        }
        set
        {
            buyableList = value;
        }
    }

    static void LoadBuyableList()
    {
        if (!buyableList)
        {
            buyableList = Resources.Load(BUYABLE_LIST_NAME) as BuyableList;
            if (!buyableList)
            {
                MagicDebug.DebugLogError("Cannot find buyableList, check path");
            }
        }
    }
    public static PixelShaderPresetsData ShaderPresetList
    {
        get
        {
            return shaderPresetList;
        }
        set
        {
            shaderPresetList = value;
        }
    }
    static void LoadShaderPresetList()
    {
        if (!shaderPresetList)
        {
            shaderPresetList = Resources.Load(SHADER_PRESET_LIST_NAME) as PixelShaderPresetsData;
            if (!shaderPresetList)
            {
                MagicDebug.DebugLog("Cannot find PixelShaderPresetsData, check path");
            }
        }
    }

    public static PreLoadingDataPerMap PreLoadingDataPerMap
    {
        get
        {
            return preLoadingDataPerMap;
        }
        set
        {
            preLoadingDataPerMap = value;
        }
    }

    static void LoadPreLoadingData()
    {
        if (!preLoadingDataPerMap)
        {
            preLoadingDataPerMap = Resources.Load(LOADING_LIST_NAME) as PreLoadingDataPerMap;
            if (!preLoadingDataPerMap)
            {
                MagicDebug.DebugLog("Cannot find LoadingScreenPerMap, check path");
            }
        }
    }
    public static ErrorLogViewer ErrorList
    {
        get
        {
            return errorList;
        }
        set
        {
            errorList = value;
        }
    }

    static void LoadErrorList()
    {
        if (!errorList)
        {
            errorList = Resources.Load(ERRORLIST_NAME) as ErrorLogViewer;
            if (!errorList)
            {
                MagicDebug.DebugLog("Cannot find GlobalLevelDescriptor, check path");
            }
        }
    }
    public static GlobalLevelDescriptor LevelDescriptorList
    {
        get
        {
            return levelDescriptorList;
        }
        set
        {
            levelDescriptorList = value;
        }
    }

    static void LoadLevelDescriptorList()
    {
        if (!levelDescriptorList)
        {
            levelDescriptorList = Resources.Load(LEVEL_DESCRIPTOR_NAME) as GlobalLevelDescriptor;
            if (!levelDescriptorList)
            {
                MagicDebug.DebugLog("Cannot find GlobalLevelDescriptor, check path");
            }
        }
    }
    public static CharacterFXManager CharacterFXManager
    {
        get
        {
            return characterFXManager;
        }
        set
        {
            characterFXManager = value;
        }
    }
    static void LoadCharacterFxList()
    {
        if (!characterFXManager)
        {
            characterFXManager = Resources.Load(FX_MANAGER_NAME) as CharacterFXManager;
            if (!characterFXManager)
            {
                MagicDebug.DebugLog("Cannot find FX Manager, check path");
            }
        }
    }

    public static UnderworldSoulParam UnderWorldSoulParam
    {
        get
        {
            return underWorldSoulParam;
        }
        set
        {
            underWorldSoulParam = value;
        }
    }

    static void LoadUnderWolrdSoulParam()
    {
        if (!underWorldSoulParam)
        {
            underWorldSoulParam = Resources.Load(UNDERWORLD_SOUL_PARAM_NAME) as UnderworldSoulParam;
            if (!underWorldSoulParam)
            {
                MagicDebug.DebugLog("Cannot find underWorldSoulParam, check path");
            }
        }

    }

    public static DeadSoulParam DeadSoulParam
    {
        get
        {
            return deadSoulParam;
        }
        set
        {
            deadSoulParam = value;
        }
    }
    static void LoadDeadSoulParam()
    {
        if (!deadSoulParam)
        {
            deadSoulParam = Resources.Load(DEAD_SOUL_PARAM_NAME) as DeadSoulParam;
            if (!deadSoulParam)
            {
                MagicDebug.DebugLog("Cannot find deadSoulParam, check path");
            }
        }
    }
    /// <summary>
    /// Has no setter, so LoadCheckPointList, reached through LoadAll, is the only way this
    /// reference is filled.
    /// </summary>
    public static CheckPointsList CheckPointsList
    {
        get
        {
            return checkPointList;
        }
    }
    static void LoadCheckPointList()
    {
        if (!checkPointList)
        {
            checkPointList = Resources.Load(CHECKPOINTS_LIST_NAME) as CheckPointsList;
            if (!checkPointList)
            {
                MagicDebug.DebugLog("Cannot find checkpoints list, check path");
            }
        }
    }
    /// <summary>
    /// Lazy like GlobalEditorParam and outside LoadAll; GlobalNetworkParam.instance reaches the
    /// asset through this getter.
    /// </summary>
    public static GlobalNetworkParam GlobalNetworkParam
    {
        get
        {
            if (!globalNetworkParam)
            {
                globalNetworkParam = Resources.Load(GLOBAL_PARAM_NETWORK_NAME) as GlobalNetworkParam;
                if (!globalNetworkParam)
                {
                    MagicDebug.DebugLog("Cannot find GlobalNetworkParam, check path");
                }
            }

            return globalNetworkParam;
        }
        set
        {
            globalNetworkParam = value;
        }
    }

    /// <summary>
    /// Lazy and outside LoadAll; the static methods of PermanentAdventureBonuses read their bonus
    /// arrays through this getter, so the first such call triggers the load.
    /// </summary>
    public static PermanentAdventureBonuses PermanentAdventureBonuses
    {
        get
        {
            if (!permanentAdventureBonuses)
            {
                permanentAdventureBonuses = Resources.Load(PERMANENT_ADVENTURE_BONUSES) as PermanentAdventureBonuses;
                if (!permanentAdventureBonuses)
                {
                    MagicDebug.DebugLog("Cannot find PermanentAdventureBonuses, check path");
                }
            }

            return permanentAdventureBonuses;
        }
        set
        {
            permanentAdventureBonuses = value;
        }
    }
}
