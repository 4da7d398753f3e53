/// <summary>
/// An animation with an amplitude.
/// </summary>
public interface IAnimateAmplitude
{
    float Amplitude { get; set; }
}
