/// <summary>
/// Type of a player attack set; (int)value is the attack-set index PlayerFight chooses: 3 up, 4
/// air, 6 crush, 8 heavy, 9 up heavy, 10 air heavy, 13 heavy down. AirUp is never chosen there and
/// takes the free index 7.
/// </summary>
public enum PlayerAttackSetType
{
    Up = 3,
    Air = 4,
    Crush = 6,
    AirUp = 7,
    UpHeavy = 9,
    AirHeavy = 10,
    HeavyDown = 13,
}
