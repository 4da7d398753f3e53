using System.Collections.Generic;

/// <summary>
/// Holds further CustomAnimators that CustomAnimator fills and empties along with its own data.
/// </summary>
public interface ICustomAnimatorReferences
{
    List<CustomAnimator> AdditionnalCustomAnimatorRefs { get; }
}
