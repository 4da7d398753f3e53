using System;

/// <summary>
/// A component acting on referenced objects of the types it lists.
/// </summary>
public interface IUseReference
{
    Type[] CompatibleTypes { get; }
}
