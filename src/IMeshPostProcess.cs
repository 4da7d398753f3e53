using UnityEngine;

/// <summary>
/// A step run by MeshBuilderV3 on the finished engine mesh, after the IMeshModifer steps.
/// </summary>
public interface IMeshPostProcess
{
    int priority { get; }
    bool HasModifications();
    void ApplyModification(ref Mesh mesh);
}
