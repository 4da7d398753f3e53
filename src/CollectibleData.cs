/*
 * Serializable collectible hierarchy. A directory holds groups tagged with a collectible type,
 * each group holds per-map groups, and each map group lists collectibles identified by map name,
 * index and type, with an optional size.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class CollectibleData
{
	public string associatedMap;
	public int collectibleIndex;
	public CollectibleType type;
	public SizeInfo size;

	public enum CollectibleType
	{
		Coin,
		Scroll
	}

	public enum SizeInfo
	{
		None,
		Small,
		Large
	}
}

[System.Serializable]
public class CollectibleDataDirectory
{
	public string Name;
	[UnityEngine.Space]
	public List<CollectibleGroup> subDirectories;
}

[System.Serializable]
public class CollectibleGroup
{
	public string Name;
	public CollectibleData.CollectibleType type;
	public List<CollectibleMapGroup> collectibleMapGroup;
}

[System.Serializable]
public class CollectibleMapGroup
{
	public string Name;
	public List<CollectibleData> collectibleGroup;
}
