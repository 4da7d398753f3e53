/// <summary>
/// Level at which an input is blocked. InputHandler counts an input as disabled when its stored
/// level is above the queried one, so the order is the use: none (0) lowest, then low, high, and
/// MultipleInput/DisabledTemp above them. NotDisabled is the same level as none.
/// </summary>
public enum DisabledType
{
    none = 0,
    NotDisabled = 0,
    low = 1,
    high = 2,
    MultipleInput = 3,
    DisabledTemp = 4,
}
