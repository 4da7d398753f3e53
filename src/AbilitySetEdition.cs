using System;

/// <summary>
/// An ability set as a scene sets it: one bool per AbilityType, in the enum's order.
/// </summary>
[Serializable]
public class AbilitySetEdition
{
    public bool[] allValues = new bool[Enum.GetValues(typeof(AbilityType)).Length];
}
