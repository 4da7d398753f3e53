/// <summary>
/// Character abilities that GlobalAbilitySet enables, disables or overrides; rules store one value
/// per ability read back as (AbilityType)i, so the values run 0..n-1.
/// </summary>
public enum AbilityType
{
    Jump,
    DoubleJump,
    Dash,
    AirDash,
    Attack,
    HeavyAttack,
    SpecialAttack,
    Grab,
    PowerUp,
    ChangePlayer,
    FallFromOneWay,
}
