/// <summary>
/// Named attack-set indices (Fight.CurrentAnimAttackSetIndex). 5 is the special-attack set that
/// PlayerFight.PerformSpecialAttack picks.
/// </summary>
public enum AnimSetIndex
{
    SandMonkPB = 5,
}
