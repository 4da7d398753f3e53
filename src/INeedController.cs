/// <summary>
/// A component that is given the controller that owns it by the object that spawns it.
/// </summary>
public interface INeedController
{
    void SetNeededControlled(CustomBehavior c);
}
