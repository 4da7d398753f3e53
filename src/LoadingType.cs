/// <summary>
/// Scene loading strategy of the settings (ScenesLoader).
/// </summary>
public enum LoadingType
{
    Coroutine,
    CoroutineInParallel,
    Parallel,
    ParallelSceneDontWait,
    Synchronous,
}
