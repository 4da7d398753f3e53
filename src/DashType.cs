/// <summary>
/// Ground or air dash; (int)value is the animator's DashType parameter.
/// </summary>
public enum DashType
{
    Ground,
    Air,
}
