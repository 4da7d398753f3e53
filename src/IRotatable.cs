/// <summary>
/// A platform that turns; MovementUtility asks it whether it lets players through from below.
/// </summary>
public interface IRotatable
{
    bool UseOneWay();
}
