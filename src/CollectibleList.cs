/*
 * Asset holding the collectible hierarchy. Its lookups walk from type to map name to index, and a
 * setter records a collectible's size. Awake and OnValidate are empty, so nothing is cached and
 * each query searches the lists.
 */
using UnityEngine;
using Magic.Helpers;

[HelpURL("http://studio-wiki.example/w/page/118190604/HOW%20TO%20-%20Collectibles")]
public class CollectibleList : ScriptableObject
{
	public CollectibleDataDirectory AllCollectibleData;

	void Awake()
	{
	}
	public void OnValidate()
	{
	}

	public CollectibleData GetCollectible(string mapName, int index, CollectibleData.CollectibleType type)
	{
		// Only the first group with a matching type is searched. Likewise, only the first map
		// group with the name and the first collectible with the index are used below.
		var directory = AllCollectibleData.subDirectories.Find(t => t.type == type);

		if (directory == null)
			return null;

		var mapDirectory = directory.collectibleMapGroup.Find(m => m.Name == mapName);

		if (mapDirectory == null)
			return null;

		return mapDirectory.collectibleGroup.Find(c => c.collectibleIndex == index);
	}

	public CollectibleGroup GetDirectory(string name)
	{
		foreach (var d in AllCollectibleData.subDirectories)
		{
			if (d.Name == name)
				return d;
		}
		return null;
	}

	/// <summary>
	/// Returns false and changes nothing when no collectible matches.
	/// </summary>
	public bool SetCollectibleAdditionalInfo(string mapName, int index, CollectibleData.CollectibleType type, CollectibleData.SizeInfo sizeInfo)
	{
		var collectible = GetCollectible(mapName, index, type);
		if (collectible != null)
		{
			collectible.size = sizeInfo;
			return true;
		}

		return false;
	}
}
