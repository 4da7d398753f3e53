/*
 * Asset that holds the achievement directory and builds a lookup from AchievementName to
 * achievement data. OnValidate rebuilds the dictionary from every group in the directory. Awake
 * and GetAchievement rebuild it lazily when it is null. GetAllAchievements and GetDirectory walk
 * the serialized lists directly instead of using the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;

[HelpURL("http://studio-wiki.example/w/page/118190604/HOW%20TO%20-%20Collectibles")]
public class AchievementList : ScriptableObject
{
    public AchievementDataDirectory AllAchievementData;

	Dictionary<AchievementName, AchievementData> achievmentDictionary;
	public Dictionary<AchievementName, AchievementData> AchievementDictionary
	{
		set
		{
			achievmentDictionary = value;
		}
		get
		{
			return achievmentDictionary;
		}
	}

	void Awake()
	{
		// Only builds the table when nothing has filled it yet, so a dictionary assigned through
		// the property is kept.
		if (achievmentDictionary == null)
			OnValidate();
	}
	public void OnValidate()
	{
		achievmentDictionary = new Dictionary<AchievementName, AchievementData>();

		if(AllAchievementData != null)
		foreach (var g in AllAchievementData.subDirectories)
		{
			GetAchievementDataInDirectoryRecursive(g, ref achievmentDictionary);
		}
	}

	/// <summary>
	/// Adds only the group's direct entries. When an AchievementName appears more than once, the
	/// first entry seen wins and later ones are skipped. A null group or null table adds nothing.
	/// </summary>
	void GetAchievementDataInDirectoryRecursive(AchievementGroup directory, ref Dictionary<AchievementName, AchievementData> achievementGroup)
	{
		if (directory == null || achievementGroup == null)
			return;

		if (directory.achievementGroup != null)
		foreach (var c in directory.achievementGroup)
		{
            if (achievementGroup.ContainsKey(c.achievementName))
			{
				continue;
			}
			achievementGroup.Add(c.achievementName, c);
		}
	}

	public List<AchievementData> GetAllAchievements()
	{
		List<AchievementData> toReturn = new List<AchievementData>();
		foreach (var directory in AllAchievementData.subDirectories)
		{
			foreach (var data in directory.achievementGroup)
			{
				toReturn.AddUniqueList(data);
			}
		}
		return toReturn;
	}

    public AchievementData GetAchievement(AchievementName name)
    {
		if (AchievementDictionary == null)
			OnValidate();

		AchievementData toReturn = null;
		// TryGetValue leaves toReturn null for a name with no entry, so unknown achievements come
		// back as null.
		AchievementDictionary.TryGetValue(name, out toReturn);

		return toReturn;
    }

	public AchievementGroup GetDirectory(string name)
	{
		foreach (var d in AllAchievementData.subDirectories)
		{
			// Returns the first group whose Name matches, or null if none does.
			if ( d.Name == name)
				return d;
		}
		return null;
	}
}
