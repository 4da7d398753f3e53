using System.Collections.Generic;

/// <summary>
/// An object that may spawn FX: the names of those FX, gathered so their bundles can be loaded
/// beforehand.
/// </summary>
public interface IFxReferences
{
    List<string> FxReferences { get; }
}
