/// <summary>
/// Which mesh creator a MeshBuilder uses.
/// </summary>
public enum MeshBuilder_Type
{
    sprite,
    proceduralGrid,
    proceduralSmoothMesh,
    fromMeshParameter,
    proceduralEdge,
}
