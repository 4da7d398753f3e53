/// <summary>
/// One step of MeshBuilderV3's mesh pipeline: the builder takes the components that implement it,
/// sorts them by priority and lets each change the mesh data in turn.
/// </summary>
public interface IMeshModifer
{
    int priority { get; }
    bool HasModifications();
    void ApplyModification(ref Magic.Visual.MeshBuilderV3.MyMesh meshParam);
}
