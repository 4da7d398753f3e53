/// <summary>
/// Override applied to an ability; OverideAbilityRule casts a float to it, so None is 0.
/// </summary>
public enum OverideAbilityType
{
    None,
    Howl,
}
