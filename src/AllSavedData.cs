/*
 * Holds the game's save state as one root object with serializable sections for progress,
 * checkpoints, abilities, collectibles, achievements, purchasables and options. Several section
 * constructors seed their records from catalogs in GlobalParam, so what a new save contains
 * depends on which catalogs are loaded when it is built. Checkpoint, collectible and achievement
 * records are found by linear search on their key fields: destination, map/index/type, or
 * achievement name. The collectible and achievement setters can persist right away through
 * SaveManager.SaveNormalSave, and OptionsSaveValues pushes stored audio and language choices into
 * the audio and localization systems.
 */
using System;
using UnityEngine;
using Magic.Helpers;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;


[Serializable]
public class AllSavedData
{
	public GameSaveValues savedGameValues;
	public CheckPointHardSaveValues savedCheckPointValues;
	public AbilitiesHardSaveValues abilitiesHardSaveValues;
    public CollectibleSaveData collectibleSaveData;
    public AchievementSaveData achievementSaveData;
    public BuyableSaveData buyableSaveData;

	public OptionsSaveValues optionsGameValues;

	/// <summary>
	/// Every section is created here, so a freshly built save has no null section; the three
	/// properties below also guard the later sections whenever their field is null.
	/// </summary>
	public AllSavedData()
	{
		savedGameValues = new GameSaveValues();
		savedCheckPointValues = new CheckPointHardSaveValues();
		abilitiesHardSaveValues = new AbilitiesHardSaveValues();
        collectibleSaveData = new CollectibleSaveData();
        achievementSaveData = new AchievementSaveData();
        buyableSaveData = new BuyableSaveData();

		optionsGameValues = new OptionsSaveValues();
	}

    /// <summary>
    /// Each of these three properties never returns null: on a null field it creates an empty
    /// section, stores it back and returns it, so callers that go through the property need no null
    /// check.
    /// </summary>
    public CollectibleSaveData CollectibleSaveData
    {
        get
        {
            if( collectibleSaveData == null )
                collectibleSaveData = new CollectibleSaveData();
            return collectibleSaveData;
        }
    }

    public AchievementSaveData AchievementSaveData
    {
        get
        {
            if( achievementSaveData == null )
                achievementSaveData = new AchievementSaveData();
            return achievementSaveData;
        }
    }

    public BuyableSaveData BuyableSaveData
    {
        get
        {
            if( buyableSaveData == null )
                buyableSaveData = new BuyableSaveData();
            return buyableSaveData;
        }
    }
}

/// <summary>
/// One best-rank record per scene, matched only on the scene string by GetBestLevelRank; WorldId is
/// not read in this file.
/// </summary>
[Serializable]
public class SceneRank
{
	public string scene;
	public int WorldId;
	public int rank;
}

[Serializable]
public class GameSaveValues
{
	/// <summary>
	/// Until a checkpoint is reached, scene stays null and checkPointID stays -1.
	/// </summary>
	public string scene;
	public int checkPointID;
	public List<Destination> checkPointPerScene;
	/// <summary>
	/// Five skin slots, one per character index, all starting at skin 0.
	/// </summary>
	public List<int> selectedSkin;

	public List<SceneRank> rankPerScene;

    //Coin values
    public int coinsCount;
    /// <summary>
    /// Spent coins are tracked apart from collected ones; the spendable amount is derived, e.g. 120
    /// collected and 45 spent gives 75 available.
    /// </summary>
    public int coinsSpendCount;
	
	//Player counting values
	int wallJumpCount;
	public int CheckpointActivateCount;
    
    //Online Values
    public int onlineScore;

	//Tutorial values
	public bool needToDisplaySkinTutorial;
	public bool alreadyDisplayedDeathTutorial;
    public bool alreadyDisplayedPowerUpTutorial;
    public bool alreadyDisplayedCoinTutorial;
    public bool alreadyDisplayedIntroVideo;

	public GameSaveValues()
	{
		scene = null;
		checkPointID = -1;
		checkPointPerScene = new List<Destination>();
		selectedSkin = new List<int>(5);
		for (int i = 0; i < 5; i++)
		{
			selectedSkin.Add(0);
		}
		rankPerScene = new List<SceneRank>();

		needToDisplaySkinTutorial = false;

		alreadyDisplayedDeathTutorial = false;
        alreadyDisplayedCoinTutorial = false;
        alreadyDisplayedPowerUpTutorial = false;
        alreadyDisplayedIntroVideo = false;
	}
    
    public int GetAvalaibleCoinsCount()
    {
        return coinsCount - coinsSpendCount; 
    }
    
    /// <summary>
    /// Adds to the collected total without clamping, so a negative value lowers it.
    /// </summary>
    public void AddCollectedCoins(int value)
    {
        coinsCount += value;
    }

	/// <summary>
	/// Out-of-range or missing slots fall back to skin 0, e.g. characterIndex 5 or -1 with the
	/// default five slots returns 0.
	/// </summary>
	public int GetSkinForCharacter(int characterIndex)
	{
        if( null == selectedSkin || characterIndex >= selectedSkin.Count || characterIndex < 0 )
        {
            return 0;
        }

        return selectedSkin[characterIndex] ;
	}
	

	/// <summary>
	/// The count is raised before the achievement check runs, so any read of GetWallJumpCount
	/// during that check already includes this jump.
	/// </summary>
	public void IncreaseWallJumpCount(Custom2DController controller)
	{
		wallJumpCount++;

		SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.WallJump, controller);
	}

	public int GetWallJumpCount
	{
		get
		{
			return wallJumpCount;
		}
	}

	/// <summary>
	/// Returns -1 when the list is null or no record has this scene name; if the name appears
	/// twice, the first record wins.
	/// </summary>
	public int GetBestLevelRank(string levelName)
	{
		if( null == rankPerScene )
        {
            return -1;
        }

        SceneRank levelRank = rankPerScene.FirstOrDefault<SceneRank>( (SceneRank r) => {return r.scene == levelName;} );

        return levelRank != null ? levelRank.rank : -1;
	}

    public int GetOnlineScore()
    {
        return onlineScore;
    }
}

[Serializable]
public class OptionsSaveValues
{
	public float exposureLevel;
	public float musicVolume;
	public float SFXVolume;
	string audioLanguage;
	public string textLanguage;

	public int resolutionW;
	public int resolutionH;
	public bool fullScreen = true;

	public bool vibration = true;

	public OptionsSaveValues()
	{
		exposureLevel = 0;
		// Volumes start at -1 and are passed unchanged to GlobalAudioManager by LoadAllOptions.
		musicVolume = -1;
		SFXVolume = -1;
		AudioLanguage = "English";
		textLanguage = " "; // to be empty so it takes the steam language or default defined.

		// The resolution is taken from the screen size at the moment this object is constructed.
		resolutionH = Screen.height;
		resolutionW = Screen.width;

		fullScreen = true;
		vibration = true;
	}

	/// <summary>
	/// An empty or single-space stored value reads back as "English"; a null stored value is
	/// returned as null.
	/// </summary>
	public string AudioLanguage
	{
		get
		{
			if (audioLanguage == string.Empty || audioLanguage == " ")
			{
				return "English";
			}
			else
			{
				return audioLanguage;
			}
		}
		set
		{
			audioLanguage = value;
		}
	}

	/// <summary>
	/// Volumes are always applied, but the text language is switched only when the localization
	/// manager reports it as available; otherwise the current language is kept.
	/// </summary>
	public void LoadAllOptions()
	{
		MagicDebug.DebugLog("load, Option music : " + musicVolume + " Fx : " + SFXVolume);

		GlobalAudioManager.SetMusicVolume(musicVolume);
		GlobalAudioManager.SetSFXVolume(SFXVolume);

        string lang = textLanguage;
        if( I2.Loc.LocalizationManager.HasLanguage( lang, true, true, true ) )
        {
            I2.Loc.LocalizationManager.CurrentLanguage = lang;
        }
	}
}


/// <summary>
/// Pairs one checkpoint destination with its unlocked flag.
/// </summary>
[Serializable]
public class CheckPointActivated
{
    public bool activated;

    public Destination checkpoint;
}

[Serializable]
public class CheckPointHardSaveValues
{
    [DataMember, SerializeField]
    public List<CheckPointActivated> checkPointActivated;

	/// <summary>
	/// One locked entry is made per catalog checkpoint, only when the catalog is loaded; otherwise
	/// the field stays null and the property getter fills it on first access.
	/// </summary>
	public CheckPointHardSaveValues()
	{
		if (checkPointActivated == null && GlobalParam.CheckPointsList != null && GlobalParam.CheckPointsList.checkPoints != null)
		{
            checkPointActivated = new List<CheckPointActivated>();
            foreach (var cp in GlobalParam.CheckPointsList.checkPoints.ToList())
            {
                checkPointActivated.Add(new CheckPointActivated(){activated = false, checkpoint = cp });
            }
		}
	}

	/// <summary>
	/// All lookups and unlocks below go through this getter, so the list is always built before it
	/// is indexed.
	/// </summary>
	public List<CheckPointActivated> CheckPointActivated
    {
        get
        {
			if (checkPointActivated == null)
			{
                checkPointActivated = new List<CheckPointActivated>();
                foreach (var cp in GlobalParam.CheckPointsList.checkPoints.ToList())
                {
                    checkPointActivated.Add(new CheckPointActivated(){activated = false, checkpoint = cp });
                }
			}
            return checkPointActivated;
        }
        set
        {
			checkPointActivated = value;
        }
    }

    /// <summary>
    /// The destination must match on ID, scene and descriptor; an unknown destination is ignored.
    /// </summary>
    public void UnlockCheckPoint(Destination dest)
    {
        int index = SpecialIndexOf(dest);
        if (index != -1)
        {
            CheckPointActivated[index].activated = true;
        }
    }

    /// <summary>
    /// A map counts as unlocked through its entry with checkpoint ID 0, e.g. UnlockMap("X") sets
    /// the first entry with scene "X" and ID 0.
    /// </summary>
    public void UnlockMap(string mapName)
    {
        int mapIndex = MapIndexOf(mapName);
        if (mapIndex != -1)
        {
            CheckPointActivated[mapIndex].activated = true;
        }
    }

	public int MapIndexOf(string mapName)
	{
		int index = -1;

        for (int i = 0; i < CheckPointActivated.Count; i++)
        {
            if (CheckPointActivated[i].checkpoint.checkpointID == 0 && CheckPointActivated[i].checkpoint.scene == mapName)
            {
                index = i;
                break;
            }
        }

        return index;
    }
	
	/// <summary>
	/// Linear scan returning the first entry that matches all three fields, or -1 when none does.
	/// </summary>
	public int SpecialIndexOf(Destination dest)
    {
		int index = -1;

        for (int i = 0; i < CheckPointActivated.Count; i++)
        {
            if (CheckPointActivated[i].checkpoint.checkpointID == dest.checkpointID && CheckPointActivated[i].checkpoint.scene == dest.scene && CheckPointActivated[i].checkpoint.descriptor == dest.descriptor)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// When allLevelsAlwaysLoaded is set, every destination reports as activated; otherwise an
    /// unknown destination reports false.
    /// </summary>
    public bool IsActivated(Destination dest)
    {
		if (GlobalGameParam.singleton.allLevelsAlwaysLoaded)
		{
			return true;
		}
		
		int index = SpecialIndexOf(dest);

        if (index != -1)
        {
            return CheckPointActivated[index].activated;
        }

        return false;
    }
}

[Serializable]
public class AbilitiesHardSaveValues
{
	public GlobalAbilities globalAbilities;

	public AbilitiesHardSaveValues()
	{
		globalAbilities = new GlobalAbilities();
	}

	/// <summary>
	/// Each ability is a private flag reached through the enum; a new enum value needs a case in
	/// both switches, or SetGlobalAbility ignores it and GetGlobalAbility returns false.
	/// </summary>
	[Serializable]
	public class GlobalAbilities
	{
		[SerializeField]
		bool airDashUnlocked;

		public GlobalAbilities()
		{
			// The constructor walks every enum value, so all abilities start locked.
			foreach(GlobalAbilitiesType t in Enum.GetValues(typeof(GlobalAbilitiesType)))
			{
				SetGlobalAbility(t, false);
			}
		}

		public enum GlobalAbilitiesType
		{
			airDash
		}

		public void SetGlobalAbility(GlobalAbilitiesType type, bool value)
		{
			switch (type)
			{
			case GlobalAbilitiesType.airDash :
				
				airDashUnlocked = value;

				break;
			
			}
		}

		public bool GetGlobalAbility(GlobalAbilitiesType type)
		{
			switch (type)
			{
			case GlobalAbilitiesType.airDash :
				
				return airDashUnlocked;

			default : 
				return false;
			}
		}
	}
}


[Serializable]
public class CollectibleSaveData
{

    [Serializable]
    public class CollectibleActivated
    {
        public string associatedMap;
        public int index;
        public CollectibleData.CollectibleType type;
        public bool activated;
    }

    /// <summary>
    /// The field initializer already creates an empty list, so the list exists even when the
    /// constructor returns early because no collectible catalog is loaded.
    /// </summary>
    public List<CollectibleActivated> collectiblesActivated = new List<CollectibleActivated>();

    public CollectibleSaveData()
    {
        if (GlobalParam.CollectibleList == null)
        {
            return;
        }

        collectiblesActivated = new List<CollectibleActivated>();
    }

    /// <summary>
    /// A collectible counts only if a record matches its map, type and index and is flagged
    /// activated; a record that exists but is inactive does not count.
    /// </summary>
    public bool IsCollected(CollectibleData collectible)
    {
        if (collectible == null)
        {
            return false;
        }

        bool result = false;

        if (collectible != null && collectiblesActivated.AnyCustom((CollectibleActivated colAct) => colAct.associatedMap == collectible.associatedMap && colAct.type == collectible.type && colAct.index == collectible.collectibleIndex && colAct.activated))
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Walks the catalog groups of type Scroll, then each map group, then each collectible, testing
    /// each one with IsCollected; every test is itself a linear scan of the saved records.
    /// </summary>
    public int NumberOfscrollCollected()
    {
        int r = 0;

        List<CollectibleGroup> scrolls = GlobalParam.CollectibleList.AllCollectibleData.subDirectories;
        for(int i = 0; i < scrolls.Count; i++)
        {
            if(scrolls[i] != null && scrolls[i].type == CollectibleData.CollectibleType.Scroll)
            {
                for(int levelIdx = 0; levelIdx < scrolls[i].collectibleMapGroup.Count; levelIdx++)
                {
                    for(int j = 0; j < scrolls[i].collectibleMapGroup[levelIdx].collectibleGroup.Count; j++)
                    {
                        if(scrolls[i].collectibleMapGroup[levelIdx].collectibleGroup[j] != null && IsCollected(scrolls[i].collectibleMapGroup[levelIdx].collectibleGroup[j]))
                        {
                            r++;
                        }
                    }
                }
            }
        }

        return r;
    }

    /// <summary>
    /// Integer percentage that truncates, e.g. 7 scrolls out of a total of 30 gives 700 / 30 = 23.
    /// </summary>
    public int GetNumberOfScrollCollectedRatio()
    {
        int count = NumberOfscrollCollected();
        MagicDebug.DebugLogError("number of scroll collected : " + count);
        return (count * 100) / GlobalGameParam.singleton.totalScrolls;
    }

    /// <summary>
    /// Only catalog collectibles are recorded: an existing record with the same map, type and index
    /// is reactivated, otherwise a new one is appended, and an already collected item changes
    /// nothing.
    /// </summary>
    public void SetCollected(string mapName, int index, CollectibleData.CollectibleType type, bool hardSaveAfter = false)
    {
        if (!IsCollected(GlobalParam.CollectibleList.GetCollectible(mapName, index, type)))
        {
            var collectible = GlobalParam.CollectibleList.GetCollectible(mapName, index, type);

            if (collectible != null)
            {
                var col = collectiblesActivated.Where(colAct => colAct != null && colAct.type == collectible.type && colAct.index == collectible.collectibleIndex && colAct.associatedMap == collectible.associatedMap).FirstOrDefault();

                if (col != null)
                {
                    col.activated = true;
                }
                else
                {
                    collectiblesActivated.Add(new CollectibleActivated(){activated = true, associatedMap = collectible.associatedMap, index = collectible.collectibleIndex, @type = collectible.type});
                }

                if(hardSaveAfter)
                    SaveManager.SaveNormalSave();
            }
        }
    }

    /// <summary>
    /// The loop runs from 0 to mapCollectibleCount inclusive, e.g. 3 checks indexes 0, 1, 2 and 3;
    /// indexes missing from the catalog give null and are not counted.
    /// </summary>
    public int GetMapCollectibleCount(string mapName, CollectibleData.CollectibleType type, int mapCollectibleCount)
    {
        int count = 0;
        CollectibleData tmpCol;
        for(int i = 0; i <= mapCollectibleCount; i++)
        {
            tmpCol = GlobalParam.CollectibleList.GetCollectible(mapName, i, type);
            if(IsCollected(tmpCol))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// A map is complete when the collected count equals the count passed in.
    /// </summary>
    public bool GetMapScrollCollectibleComplete(string mapName, int mapCollectibleCount)
    {
        return (GetMapCollectibleCount(mapName, CollectibleData.CollectibleType.Scroll, mapCollectibleCount) == mapCollectibleCount);
    }

    /// <summary>
    /// Sums the catalog coin value of each activated coin record for the map, e.g. two small coins
    /// and one large coin give 2 × coinSmallValue + coinLargeValue; records missing from the
    /// catalog add nothing.
    /// </summary>
    public int GetMapCoinCollectibleTotalValue(string mapName, int mapCollectibleCount)
    {
        int count = 0;
        int curValue = 0;
        CollectibleData tmpCol;

        var colsActivated = collectiblesActivated.FindAll(delegate (CollectibleSaveData.CollectibleActivated t)
        {
            return (t.activated && t.associatedMap == mapName && t.type == CollectibleData.CollectibleType.Coin);
        });

        foreach(var colAct in colsActivated)
        {
            tmpCol = GlobalParam.CollectibleList.GetCollectible(colAct.associatedMap, colAct.index, colAct.type);
            if(tmpCol != null)
            {
                curValue = GetCoinValue(tmpCol.size);
                count += curValue;
            }
        }

        return count;
    }

    /// <summary>
    /// Sizes other than Small and Large are worth 0.
    /// </summary>
    public int GetCoinValue(CollectibleData.SizeInfo size)
    {
        switch (size)
        {
            case (CollectibleData.SizeInfo.Small):
                {
                    return GlobalGameParam.singleton.coinSmallValue;
                }
            case (CollectibleData.SizeInfo.Large):
                {
                    return GlobalGameParam.singleton.coinLargeValue;
                }
            default:
                return 0;

        }
    }

    /// <summary>
    /// Compares the summed coin value with the second argument, e.g. coins worth 1, 1 and 5 with an
    /// argument of 7 count as complete.
    /// </summary>
    public bool GetMapCoinCollectibleComplete(string mapName, int mapCollectibleCount)
    {
        return (GetMapCoinCollectibleTotalValue(mapName, mapCollectibleCount) == mapCollectibleCount);
    }



}

[Serializable]
public class AchievementSaveData
{

    [Serializable]
    public class AchievementActivated
    {
        public AchievementName achievementName;
        public bool activated;
        public bool sent;
    }

    public List<AchievementActivated> achievementsActivated = new List<AchievementActivated>();

    /// <summary>
    /// Seeds one record per catalog achievement with both flags false; without a catalog the
    /// initializer's empty list is kept.
    /// </summary>
    public AchievementSaveData()
    {
        if (GlobalParam.AchievementList == null)
        {
            return;
        }

        achievementsActivated = new List<AchievementActivated>();

        foreach (AchievementData data in GlobalParam.AchievementList.AchievementDictionary.Values)
        {
            achievementsActivated.Add(new AchievementActivated
            {
                activated = false,
                achievementName = data.achievementName,
                sent = false
            });
        }
    }

    /// <summary>
    /// Done if any record with this name is activated; a null achievement reports false.
    /// </summary>
    public bool IsDone(AchievementData achievement)
    {
        bool hasBeenActivated = false;
        if (achievement != null)
        {
            for (int i = 0; i < achievementsActivated.Count; i++)
            {
                if (achievementsActivated[i].achievementName == achievement.achievementName && achievementsActivated[i].activated)
                {
                    hasBeenActivated = true;
                    break;
                }
            }
        }

        return hasBeenActivated;
    }

    public bool IsSent(AchievementData achievement)
    {
        bool hasBeenSent = false;
        if (achievement != null)
        {
            for (int i = 0; i < achievementsActivated.Count; i++)
            {
                if (achievementsActivated[i].achievementName == achievement.achievementName && achievementsActivated[i].sent)
                {
                    hasBeenSent = true;
                    break;
                }
            }
        }

        return hasBeenSent;
    }

    /// <summary>
    /// Sets activated on the first record with this name or appends one; the appended record keeps
    /// sent at its default of false.
    /// </summary>
    public void SetDone(AchievementData achievement, bool hardSaveAfter = false)
    {
        bool hasBeenActivated = IsDone(achievement);

        if (!hasBeenActivated)
        {
            if (achievement != null)
            {
                var ach = achievementsActivated.Where(act => act != null && act.achievementName == achievement.achievementName).FirstOrDefault();

                if (ach != null)
                {
                    ach.activated = true;
                }
                else
                {
                    achievementsActivated.Add(new AchievementActivated() { activated = true, achievementName = achievement.achievementName });
                }

                if(hardSaveAfter)
                    SaveManager.SaveNormalSave();
            }

        }
    }

    /// <summary>
    /// An existing record only gets sent set, but an appended record is marked both activated and
    /// sent, so sending an unrecorded achievement also marks it done.
    /// </summary>
    public void SetSent(AchievementData achievement, bool hardSaveAfter = false)
    {
        bool hasBeenSent = IsSent(achievement);

        if (!hasBeenSent)
        {
            if (achievement != null)
            {
                var ach = achievementsActivated.Where(act => act != null && act.achievementName == achievement.achievementName).FirstOrDefault();

                if (ach != null)
                {
                    ach.sent = true;
                }
                else
                {
                    MagicDebug.DebugLog("Set sent for achievement : " + achievement.uniqueName);
                    achievementsActivated.Add(new AchievementActivated() { activated = true, achievementName = achievement.achievementName, sent = true });
                }

                if(hardSaveAfter)
                    SaveManager.SaveNormalSave();
            }
        }
    }

    /// <summary>
    /// Clears both flags, or appends a cleared record, and then always saves; SetDone and SetSent
    /// save only when hardSaveAfter is true.
    /// </summary>
    public void Reset(AchievementData achievement)
    {
        if (achievement != null)
        {
            var ach = achievementsActivated.Where(act => act != null && act.achievementName == achievement.achievementName).FirstOrDefault();

            if (ach != null)
            {
                ach.sent = false;
                ach.activated = false;
            }
            else
            {
                MagicDebug.DebugLog("Set sent for achievement : " + achievement.uniqueName);
                achievementsActivated.Add(new AchievementActivated() { activated = false, achievementName = achievement.achievementName, sent = false });
            }

            SaveManager.SaveNormalSave();
        }
    }

}
