/*
 * Asset listing purchasable items by directory. It offers a lookup by unique name and a helper
 * that builds skin item names from character and skin indices.
 */
using UnityEngine;
using Magic.Helpers;

public class BuyableList : ScriptableObject
{
    public BuyableDataDirectory[] AllBuyableData;

    /// <summary>
    /// Returns the first item whose UniqueName matches across all directories, or null.
    /// </summary>
    public BuyableData GetBuyable(string name)
    {
        foreach (var directory in AllBuyableData)
        {
            foreach (var data in directory.buyables)
            {
                if (data.UniqueName == name)
                    return data;
            }
        }
        return null;
    }

	public static string GetBuyableSkinName(int characterIndex, int skinIndex)
	{
		string name = "Skin_";
		// Example: character 1 with skin 3 gives Skin_SH_03. A character index outside 0–3 adds no
		// prefix, giving Skin_03.
		switch (characterIndex)
		{
			case 0:
				name += "MK_";
				break;
			case 1:
				name += "SH_";
				break;
			case 2:
				name += "KH_";
				break;
			case 3:
				name += "SM_";
				break;
		}
	
		name += skinIndex.ToString("00");

		return name;
	}
}
