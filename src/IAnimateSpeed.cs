/// <summary>
/// An animation with a speed.
/// </summary>
public interface IAnimateSpeed
{
    float Speed { get; set; }
}
