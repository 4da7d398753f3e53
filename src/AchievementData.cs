/*
 * Serializable data for achievements. Each achievement pairs an AchievementName key with its
 * platform identifiers, and achievements are nested into named groups under a named directory.
 */
using System.Collections.Generic;

[System.Serializable]
public class PerPlatformID
{
	public string steamID;
	public string xboxID;
	public int ps4ID;
}

[System.Serializable]
public class AchievementData
{
	public AchievementName achievementName;
	public string uniqueName;
    public string description;
	public PerPlatformID idPerPlatform;

    public Achievement achievement;
}

[System.Serializable]
public class AchievementDataDirectory
{
	public string Name;
	[UnityEngine.Space]
    public List<AchievementGroup> subDirectories;
}

[System.Serializable]
public class AchievementGroup
{
	public string Name;
    public List<AchievementData> achievementGroup;
}
