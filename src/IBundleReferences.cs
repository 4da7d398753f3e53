using System.Collections.Generic;

/// <summary>
/// An object that needs asset bundles: the bundles to load before it is used.
/// </summary>
public interface IBundleReferences
{
    List<BundleReference> BundleReferences { get; }
}
