/// <summary>
/// Serializable purchasable items, each a unique name with a cost, grouped into named directories.
/// </summary>
[System.Serializable]
public class BuyableData
{
	public string UniqueName;
	public int cost;
}

[System.Serializable]
public class BuyableDataDirectory
{
	public string Name;
	public BuyableData[] buyables;
}
