/// <summary>
/// An animation with both a speed and an amplitude.
/// </summary>
public interface ICoreAnimate : IAnimateSpeed, IAnimateAmplitude
{
}
