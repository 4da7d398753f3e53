/*
 * Holds per-level data for loading and for play, as an asset created from the editor menu. The
 * class is partial, so other declarations may add members.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Describe a level as want we need to know for loading and in game.
/// </summary>
[CreateAssetMenu(menuName = "Magic/Level settings")]
public partial class LevelDescriptor : ScriptableObject
{
    public LevelType levelType;
    public PlayerSubType playerType;
    public LoadingScreenPerMapData loadingData;

    public List<SoundBank> neededSoundBanks;

    public bool overrideNextLevel;

    public string forcedNextLevel = string.Empty;

    public int worldId;

    public string levelName;
    [I2Term]
    public string inGameLevelName = "World And Level Names/SC/SC_01";
    public bool displayLevelNameOnLaunch = true;

    public int smallCoinCountToSpawn;
    public int largeCoinCountToSpawn;

    /// <summary>
    /// Collectible totals default to 20 coins and 5 scrolls unless set on the asset.
    /// </summary>
    [Header("Collectibles")]
    public int collectibleCoinCount = 20;
    public int collectibleScrollCount = 5;

    [Header("Time")]
    public string bestRankTime = "10:10";
}
