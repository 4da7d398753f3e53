using System.Collections.Generic;

/// <summary>
/// An object that spawns GPE prefabs: their names, gathered like IFxReferences.
/// </summary>
public interface IGpeReferences
{
    List<string> gpeReferences { get; }
}
