/// <summary>
/// Enemy size class; EnemiesManager sets type = (EnemySizeType)i for its i-th category, so the
/// values run 0..n-1.
/// </summary>
public enum EnemySizeType
{
    average,
    big,
    flying,
}
